namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// Interaction logic for RestrictVisitorView.xaml
    /// </summary>
    public partial class RestrictVisitorView : DialogWindow
    {
        /// <summary>
        /// Code-behind holds no logic beyond loading the markup; dialog behaviour comes from
        /// DialogWindow.
        /// </summary>
        public RestrictVisitorView()
        {
            InitializeComponent();
        }
    }
}
