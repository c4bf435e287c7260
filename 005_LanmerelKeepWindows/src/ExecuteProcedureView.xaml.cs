/*
 * Code-behind for the procedure execution view, handing Loaded and Unloaded on to the
 * PanelViewModel set as its DataContext.
 */
using DevExpress.Xpf.Core;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// Interaction logic for ExecuteProcedureView.xaml
    /// </summary>
    public partial class ExecuteProcedureView : UserControl
    {
        public ExecuteProcedureView()
        {
            InitializeComponent();

            // Loaded is awaited inside an async handler, and the cast fails if DataContext is not
            // a PanelViewModel.
            Loaded += async (sender, e) => await ((PanelViewModel)DataContext).Loaded();
            Unloaded += (sender, e) => ((PanelViewModel)DataContext).Unloaded();
        }
    }
}
