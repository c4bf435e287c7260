/*
 * Code-behind for a dialog window whose constructor only loads its XAML layout.
 */
namespace Lanmerel.Keep.Windows
{
    public partial class AddElevatorSettingView : DialogWindow
    {
        public AddElevatorSettingView()
        {
            InitializeComponent();
        }
    }
}
