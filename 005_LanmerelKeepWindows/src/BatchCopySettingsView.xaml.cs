using System.Windows;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// Interaction logic for CopySettingsView.xaml
    /// </summary>
    public partial class CopySettingsView : DialogWindow
    {
        public CopySettingsView()
        {
            // InitializeComponent must run first, because until it does the controls declared in
            // the XAML do not exist.
            InitializeComponent();
        }
    }
}
