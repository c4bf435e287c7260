/*
 * Code-behind that builds the control's XAML content and then forwards its Loaded event, awaited,
 * and its Unloaded event to the data context, cast to PanelViewModel.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.Core;
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.WebApi.Wrapper;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// Interaction logic for KoneCabinAccessView.xaml
    /// </summary>
    public partial class KoneCabinAccessView : UserControl
    {
        public KoneCabinAccessView()
        {
            InitializeComponent();
            Loaded += async (sender, e) => await ((PanelViewModel)DataContext).Loaded();
            Unloaded += (sender, e) => ((PanelViewModel)DataContext).Unloaded();
        }
    }
}
