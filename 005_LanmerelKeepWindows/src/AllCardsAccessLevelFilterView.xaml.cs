using Lanmerel.Keep.WebApi.Model;
using System;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.Core;
using DevExpress.Mvvm;
using DevExpress.Xpf.Bars;
using DevExpress.Xpf.Docking;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Printing;
using DevExpress.Xpf.Ribbon;
using DevExpress.Xpf.Editors;
using DevExpress.XtraPrinting;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// Interaction logic for AllCardsAccessLevelFilterView.xaml
    /// </summary>
    public partial class AllCardsAccessLevelFilterView : UserControl
    {
        public AllCardsAccessLevelFilterView()
        {
            InitializeComponent();

            Loaded += async (sender, e) =>
            {
                await ((PanelViewModel)DataContext).Loaded();
            };

            Unloaded += (sender, e) =>
            {
                ((PanelViewModel)DataContext).Unloaded();
            };
        }

        private async void ReportFilterLoaded(object sender, RoutedEventArgs e)
        {
            await ((AllCardsAccessLevelFilterViewModel)DataContext).Loaded();
        }

        private void OnEditorActivated(object sender, RoutedEventArgs e)
        {
            var edit = sender as DevExpress.Xpf.Editors.TextEdit;
            if (edit != null && edit.Name == "DisplayName")
            {
                ((AllCardsAccessLevelFilterViewModel)DataContext).ErrorEvent = edit;
            }
        }
    }
}
