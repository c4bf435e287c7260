namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// Interaction logic for UpdateControllerFirmwareView.xaml
    /// </summary>
    public partial class UpdateControllerFirmwareView : DialogWindow
    {
        /// <summary>
        /// Only builds the markup; firmware update behaviour is not handled in this code-behind.
        /// </summary>
        public UpdateControllerFirmwareView()
        {
            InitializeComponent();
        }
    }
}
