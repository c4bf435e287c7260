using System.Windows;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// Interaction logic for SelectItemView.xaml
    /// </summary>
    public partial class SelectItemView : DialogWindow
    {
        /// <summary>
        /// Initializes a new instance of the select item view class.
        /// </summary>
        public SelectItemView()
        {
            // Loads the XAML-defined controls; anything touching named elements must come after
            // this call.
            InitializeComponent();
        }
    }
}
