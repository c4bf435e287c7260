using System.Windows;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// Interaction logic for SelectItemsView.xaml
    /// </summary>
    public partial class SelectItemsView : DialogWindow
    {
        /// <summary>
        /// Initializes a new instance of the select items view class.
        /// </summary>
        public SelectItemsView()
        {
            // Loads the XAML-defined controls; anything touching named elements must come after
            // this call.
            InitializeComponent();
        }
    }
}
