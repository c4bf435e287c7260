/*
 * Forwards the control's Loaded and Unloaded events to the PanelViewModel in its DataContext,
 * awaiting the asynchronous Loaded call.
 */
using System.Windows;
using System.Windows.Controls;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// Interaction logic for ScheduledReportView.xaml
    /// </summary>
    public partial class ScheduledReportView : UserControl
    {
        public ScheduledReportView()
        {
            InitializeComponent();
            Loaded += async (sender, e) => await ((PanelViewModel)DataContext).Loaded();
            Unloaded += (sender, e) => ((PanelViewModel)DataContext).Unloaded();
        }
    }
}
