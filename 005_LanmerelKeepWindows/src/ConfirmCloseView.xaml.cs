namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// Interaction logic for ConfirmCloseView.xaml
    /// </summary>
    public partial class ConfirmCloseView : DialogWindow
    {
        /// <summary>
        /// Behaviour comes from the markup and DialogWindow; no code-behind logic.
        /// </summary>
        public ConfirmCloseView()
        {
            InitializeComponent();
        }
    }
}
