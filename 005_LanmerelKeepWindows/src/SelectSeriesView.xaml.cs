using System.Windows;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// Interaction logic for SelectSeriesView.xaml
    /// </summary>
    public partial class SelectSeriesView : DialogWindow
    {
        /// <summary>
        /// Initializes a new instance of the select series view class.
        /// </summary>
        public SelectSeriesView()
        {
            // Loads the XAML-defined controls; anything touching named elements must come after
            // this call.
            InitializeComponent();
        }
    }
}
