/*
 * Code-behind for a WPF user control that forwards its Loaded and Unloaded events to the
 * PanelViewModel in its DataContext, awaiting the async Loaded call.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.LayoutControl;
using DevExpress.Mvvm;
using Lanmerel.Keep.WebApi.Model;
using Group = DevExpress.Xpf.LayoutControl.LayoutGroup;
using DevExpress.Xpf.Editors;

namespace Lanmerel.Keep.Windows
{
    public partial class AwsSnsEventDestinationView : UserControl
    {
        public AwsSnsEventDestinationView()
        {
            InitializeComponent();
            Loaded += async (s, e) => { await ((PanelViewModel)DataContext).Loaded(); };
            Unloaded += (s, e) => { ((PanelViewModel)DataContext).Unloaded(); };
        }
    }
}
