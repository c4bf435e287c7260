namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// Interaction logic for VisualVerificationDialogView.xaml
    /// </summary>
    public partial class VisualVerificationDialogView : DialogWindow
    {
        public VisualVerificationDialogView()
        {
            // Loads the XAML layout; named elements stay null until this runs.
            InitializeComponent();
        }
    }
}
