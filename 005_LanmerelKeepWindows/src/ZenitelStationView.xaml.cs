/*
 * Passes the control's Loaded and Unloaded events to the PanelViewModel set as its DataContext, so
 * the panel loads its data when shown and is told when it leaves the visual tree.
 */
using DevExpress.Mvvm.UI;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Grid;
using Lanmerel.Keep.WebApi.Model;
using Newtonsoft.Json;
using System;
using System.Windows;
using System.Windows.Controls;
namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// Interaction logic for ZenitelStationView.xaml
    /// </summary>
    public partial class ZenitelStationView : UserControl
    {
        public ZenitelStationView()
        {
            InitializeComponent();

            Loaded += async (sender, e) =>
            {
                await (DataContext as PanelViewModel).Loaded();
            };

            Unloaded += (sender, e) =>
            {
                (DataContext as PanelViewModel).Unloaded();
            };
        }
    }
}
