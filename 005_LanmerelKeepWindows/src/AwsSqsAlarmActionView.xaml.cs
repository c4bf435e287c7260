/*
 * Code-behind that forwards the view's load and unload events to the PanelViewModel in its
 * DataContext.
 */
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Grid;
using System;
using System.Windows;
using System.Windows.Controls;


namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// Interaction logic for AwsSqsAlarmActionView.xaml
    /// </summary>
    public partial class AwsSqsAlarmActionView : UserControl
    {
        public AwsSqsAlarmActionView()
        {
            InitializeComponent();

            // DataContext must already hold a PanelViewModel when these events fire, or the cast
            // throws.
            Loaded += async (sender, e) => await ((PanelViewModel)DataContext).Loaded();
            Unloaded += (sender, e) => ((PanelViewModel)DataContext).Unloaded();
        }
    }
}
