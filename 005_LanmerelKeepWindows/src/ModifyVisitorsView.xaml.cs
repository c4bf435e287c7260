/*
 * Dialog window whose content is declared in its paired XAML markup.
 */
namespace Lanmerel.Keep.Windows
{
    public partial class ModifyVisitorsView : DialogWindow
    {
        public ModifyVisitorsView()
        {
            // Builds the XAML-declared controls; they exist only after this call.
            InitializeComponent();
        }
    }
}
