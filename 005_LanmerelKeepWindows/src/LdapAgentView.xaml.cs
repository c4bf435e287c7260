/*
 * Connects this view's lifecycle to the PanelViewModel in its DataContext, awaiting its Loaded
 * when the control loads and calling Unloaded when the control unloads.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.UI;
using DevExpress.Xpf.Bars;
using DevExpress.Xpf.Core.ServerMode;
using DevExpress.Xpf.Docking.ViewInfo;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.LayoutControl;
using Lanmerel.Keep.WebApi.Model;
using static Lanmerel.Keep.WebApi.Wrapper.Extensions;
using Lanmerel.Keep.Windows.Properties;
using System;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Threading;

namespace Lanmerel.Keep.Windows
{
    public partial class LdapAgentView : UserControl
    {
        public LdapAgentView()
        {
            InitializeComponent();
            Loaded += async (sender, e) =>
            {
                // DataContext must already be a PanelViewModel when the control loads, or the cast
                // throws.
                await ((PanelViewModel)DataContext).Loaded();
            };
            Unloaded += (sender, e) =>
            {
                ((PanelViewModel)DataContext).Unloaded();
            };
        }
    }
}
