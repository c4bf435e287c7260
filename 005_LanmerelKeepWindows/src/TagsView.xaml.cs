
/*
 * Code-behind for a dialog window whose constructor just initializes its markup-defined
 * components.
 */
namespace Lanmerel.Keep.Windows
{
    public partial class TagsView : DialogWindow
    {
        public TagsView() => InitializeComponent();
    }
}
