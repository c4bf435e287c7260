/*
 * Code-behind for the linking window; it only loads the XAML-defined content.
 */
namespace Lanmerel.Keep.Windows
{
    public partial class LinkingView
    {
        public LinkingView()
        {
            InitializeComponent();
        }
    }
}
