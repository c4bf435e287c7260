using System;
using System.Windows;
using System.ComponentModel;
using System.Windows.Controls;
using DevExpress.Mvvm;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Printing;

namespace Lanmerel.Keep.Windows
{
    public partial class AssignedCardsReportFilterView : UserControl
    {
        public AssignedCardsReportFilterView()
        {
            InitializeComponent();
            Loaded += async (sender, e) => await ((PanelViewModel)DataContext).Loaded();
            Unloaded += (sender, e) => ((PanelViewModel)DataContext).Unloaded();
        }

        private async void ReportFilterLoaded(object sender, RoutedEventArgs e)
        {
            await ((AssignedCardsReportFilterViewModel)DataContext).Loaded();
        }
        
        private void OnEditorActivated(object sender, RoutedEventArgs e)
        {
            TextEdit tref = sender as TextEdit;
            if (tref != null && tref.Name == "DisplayName")
                ((AssignedCardsReportFilterViewModel)DataContext).ErrorEvent = tref;
        }
    }
}
