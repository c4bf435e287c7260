using System.Windows.Controls;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// Interaction logic for AccessLevelsListView.xaml
    /// </summary>
    public partial class AccessLevelsListView : UserControl
    {
        public AccessLevelsListView()
        {
            InitializeComponent();
            // The panel loads its data the first time it is shown.
            Loaded += async (sender, e) => await ((PanelViewModel)DataContext).Loaded();
        }
    }
}
