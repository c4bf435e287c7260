using System.Windows.Controls;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// Interaction logic for CustomResistanceListView.xaml
    /// </summary>
    public partial class CustomResistanceListView : UserControl
    {
        public CustomResistanceListView()
        {
            InitializeComponent();
            // The panel loads its data the first time it is shown.
            Loaded += async (sender, e) => await ((PanelViewModel)DataContext).Loaded();
        }
    }
}
