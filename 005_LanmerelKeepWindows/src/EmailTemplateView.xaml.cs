using System.Windows.Controls;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// Interaction logic for EmailTemplateView.xaml
    /// </summary>
    public partial class EmailTemplateView : UserControl
    {
        public EmailTemplateView()
        {
            InitializeComponent();
            // The panel loads its data the first time it is shown.
            Loaded += async (sender, e) => await ((PanelViewModel)DataContext).Loaded();
        }
    }
}
