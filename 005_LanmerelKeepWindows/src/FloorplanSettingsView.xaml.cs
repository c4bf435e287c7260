using System.Windows;

namespace Lanmerel.Keep.Windows
{
    public partial class FloorplanSettingsView : DialogWindow
    {
        public FloorplanSettingsView()
        {
            // Loads the XAML, whose Grid holds a row per device type.
            InitializeComponent();
        }
    }
}
