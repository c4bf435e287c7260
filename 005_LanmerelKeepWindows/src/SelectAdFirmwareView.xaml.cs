using System.Windows;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// Interaction logic for SelectAdFirmwareView.xaml
    /// </summary>
    public partial class SelectAdFirmwareView : DialogWindow
    {
        /// <summary>
        /// Initializes a new instance of the select ad firmware view class.
        /// </summary>
        public SelectAdFirmwareView()
        {
            // Loads the XAML-defined controls; anything touching named elements must come after
            // this call.
            InitializeComponent();
        }
    }
}
