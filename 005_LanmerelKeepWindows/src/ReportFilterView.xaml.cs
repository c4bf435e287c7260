namespace Lanmerel.Keep.Windows
{
    public partial class ReportFilterView : DialogWindow
    {
        public ReportFilterView()
        {
            InitializeComponent();
        }
    }
}
