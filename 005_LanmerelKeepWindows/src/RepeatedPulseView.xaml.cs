namespace Lanmerel.Keep.Windows
{
    public partial class RepeatedPulseView : DialogWindow
    {
        public RepeatedPulseView()
        {
            InitializeComponent();
        }
    }
}
