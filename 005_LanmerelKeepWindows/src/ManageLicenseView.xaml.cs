/*
 * Forwards the control's Loaded and Unloaded events to its PanelViewModel DataContext, so
 * DataContext must already be one when either event fires.
 */
using System.Windows.Controls;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// Interaction logic for ManageLicenseView.xaml
    /// </summary>
    public partial class ManageLicenseView : UserControl
    {
        public ManageLicenseView()
        {
            InitializeComponent();

            this.Loaded += async (sender, e) => await ((PanelViewModel)DataContext).Loaded();
            this.Unloaded += (sender, e) => ((PanelViewModel)DataContext).Unloaded();
        }
    }
}
