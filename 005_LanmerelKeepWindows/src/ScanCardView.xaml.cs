namespace Lanmerel.Keep.Windows
{
    public partial class ScanCardView : DialogWindow
    {
        public ScanCardView()
        {
            InitializeComponent();
        }
    }
}
