/*
 * Code-behind for a dialog window whose constructor only loads its XAML layout.
 */
namespace Lanmerel.Keep.Windows
{
    public partial class AddNoteView : DialogWindow
    {
        public AddNoteView()
        {
            InitializeComponent();
        }
    }
}
