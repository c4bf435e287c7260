/*
 * Code-behind that forwards the control's Loaded and Unloaded events to the PanelViewModel held in
 * its DataContext.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Mvvm.Native;
using DevExpress.Mvvm.POCO;
using DevExpress.Office.Import.Xaml;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Core.DataSources;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Editors.ExpressionEditor;
using DevExpress.Xpf.Editors.Settings;
using DevExpress.Xpf.Editors.Validation;
using Lanmerel.Keep.WebApi.Model;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// Interaction logic for OrigoConfigurationView.xaml
    /// </summary>
    public partial class OrigoConfigurationView : UserControl
    {
        public OrigoConfigurationView()
        {
            InitializeComponent();
            // The cast is direct, so the DataContext must already be a PanelViewModel whenever
            // these events fire.
            Loaded += async (sender, e) => await ((PanelViewModel)DataContext).Loaded();
            Unloaded += (sender, e) => ((PanelViewModel)DataContext).Unloaded();
        }
    }
}
