/*
 * Code-behind for a user control that forwards its Loaded and Unloaded events to the
 * PanelViewModel in its DataContext, awaiting the asynchronous Loaded call.
 */
using System.Windows;
using System.Windows.Controls;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// Interaction logic for CustomResistorTableView.xaml
    /// </summary>
    public partial class CustomResistorTableView : UserControl
    {
        public CustomResistorTableView()
        {
            InitializeComponent();
            Loaded += async (sender, e) =>
                    await ((PanelViewModel)DataContext).Loaded();

            Unloaded += (sender, e) =>
                    ((PanelViewModel)DataContext).Unloaded();
        }
    }
}
