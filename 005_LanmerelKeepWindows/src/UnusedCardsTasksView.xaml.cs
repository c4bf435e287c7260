using DevExpress.Xpf.Editors;
using System.Windows;
using System.Windows.Controls;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// Interaction logic for UnusedCardsTasksView.xaml
    /// </summary>
    public partial class UnusedCardsTasksView : UserControl
    {
        public UnusedCardsTasksView()
        {
            InitializeComponent();

            Loaded += async (sender, e) => await ((PanelViewModel)DataContext).Loaded();

            Unloaded += (sender, e) => ((PanelViewModel)DataContext).Unloaded();
        }

        private async void ReportFilterLoaded(object sender, System.Windows.RoutedEventArgs e)
        {
            await ((UnusedCardsTasksViewModel)DataContext).Loaded();
        }

        private void OnEditorActivated(object sender, System.Windows.RoutedEventArgs e)
        {
            var editor = sender as TextEdit;

            if (editor != null)
            {
                if (editor.Name == "DisplayName")
                {
                    ((UnusedCardsTasksViewModel)DataContext).ErrorEvent = editor;
                }
            }
        }
    }
}
