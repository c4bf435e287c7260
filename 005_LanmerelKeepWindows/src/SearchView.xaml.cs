using System.Windows;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// Interaction logic for SearchView.xaml
    /// </summary>
    public partial class SearchView : DialogWindow
    {
        /// <summary>
        /// Initializes a new instance of the search view class.
        /// </summary>
        public SearchView()
        {
            // Loads the XAML-defined controls; bindings and named elements are unavailable until
            // this runs.
            InitializeComponent();
        }
    }
}
