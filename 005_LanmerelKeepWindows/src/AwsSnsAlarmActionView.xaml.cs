/*
 * Code-behind for the SNS alarm action panel, forwarding its Loaded and Unloaded events to the
 * PanelViewModel in its DataContext, with the async load awaited inside the handler.
 */
using System.Windows;
using System.Windows.Controls;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// Interaction logic for AwsSnsAlarmActionView.xaml
    /// </summary>
    public partial class AwsSnsAlarmActionView : UserControl
    {
        public AwsSnsAlarmActionView()
        {
            InitializeComponent();
            Loaded += async (sender, e) => await ((PanelViewModel)DataContext).Loaded();
            Unloaded += (sender, e) => ((PanelViewModel)DataContext).Unloaded();
        }
    }
}
