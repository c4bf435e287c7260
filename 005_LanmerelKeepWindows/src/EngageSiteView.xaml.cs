/*
 * Code-behind that passes the control's Loaded and Unloaded events on to the PanelViewModel set as
 * its DataContext.
 */
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Scheduler;
using Lanmerel.Keep.Windows.Contracts.VideoPlayer;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// Interaction logic for EngageSiteView.xaml
    /// </summary>
    public partial class EngageSiteView : UserControl
    {
        public EngageSiteView()
        {
            InitializeComponent();

            Loaded += async (object sender, RoutedEventArgs e) =>
            {
                // The DataContext must be a PanelViewModel when the control loads, because any
                // other type makes this cast throw.
                await ((PanelViewModel)DataContext).Loaded();
            };

            Unloaded += (object sender, RoutedEventArgs e) =>
            {
                ((PanelViewModel)DataContext).Unloaded();
            };
        }
    }
}
