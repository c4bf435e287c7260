using System.Windows.Controls;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// Interaction logic for PeopleListView.xaml
    /// </summary>
    public partial class PeopleListView : UserControl
    {
        public PeopleListView()
        {
            InitializeComponent();
            // The panel loads its data the first time it is shown.
            Loaded += async (sender, e) => await ((PanelViewModel)DataContext).Loaded();
        }
    }
}
