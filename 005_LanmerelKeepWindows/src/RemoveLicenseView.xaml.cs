
/*
 * Dialog window code-behind that only builds its component tree from XAML.
 */
namespace Lanmerel.Keep.Windows
{
    public partial class RemoveLicenseView : DialogWindow
    {
        public RemoveLicenseView() : base()
        {
            InitializeComponent();
        }
    }
}
