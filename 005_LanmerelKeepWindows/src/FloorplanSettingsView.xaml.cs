using System.Windows;

namespace Lanmerel.Keep.Windows
{
    public partial class FloorplanSettingsView : DialogWindow
    {
        public FloorplanSettingsView()
        {
            // Loads the XAML, whose layout is a single empty Grid.
            InitializeComponent();
        }
    }
}
