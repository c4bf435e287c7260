/*
 * Code-behind for the Kinesis alarm action panel, forwarding its Loaded and Unloaded events to the
 * PanelViewModel bound as its DataContext.
 */
using System.Windows;
using System.Windows.Controls;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// Interaction logic for AwsKinesisAlarmActionView.xaml
    /// </summary>
    public partial class AwsKinesisAlarmActionView : UserControl
    {
        public AwsKinesisAlarmActionView()
        {
            InitializeComponent();
            // DataContext must already be a PanelViewModel when these events fire, or the cast
            // throws.
            Loaded += async (sender, e) => await ((PanelViewModel)DataContext).Loaded();
            Unloaded += (sender, e) => ((PanelViewModel)DataContext).Unloaded();
        }
    }
}
