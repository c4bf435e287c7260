/*
 * Code-behind forwarding the control's Loaded and Unloaded events to the PanelViewModel set as its
 * DataContext.
 */
using System.Windows;
using System.Windows.Controls;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// Interaction logic for ConfigurationTemplateView.xaml
    /// </summary>
    public partial class ConfigurationTemplateView : UserControl
    {
        public ConfigurationTemplateView()
        {
            InitializeComponent();

            // The cast throws if DataContext is not a PanelViewModel when the event fires.
            Loaded += async (object sender, RoutedEventArgs e) => await ((PanelViewModel)DataContext).Loaded();
            Unloaded += (object sender, RoutedEventArgs e) => ((PanelViewModel)DataContext).Unloaded();
        }
    }
}
