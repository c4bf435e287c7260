/*
 * Hosts a floorplan panel: load and unload go to the panel view model, a double-click on a
 * floorplan link opens the linked plan, and the mouse wheel zooms.
 */
using DevExpress.Xpf.Core;
using Lanmerel.Keep.WebApi.Wrapper;
using Flurl.Http;
using Newtonsoft.Json;
using Lanmerel.Keep.WebApi.Model;
using System;
using System.Dynamic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Lanmerel.Keep.Windows
{
    public partial class ViewFloorplanView : UserControl
    {
        private ViewFloorplanViewModel ViewFloorplanViewModel { get; set; }
        public ViewFloorplanView()
        {
            InitializeComponent();
            DataContextChanged += OnDataContextChanged;
            Loaded += async (sender, e) => { await ((PanelViewModel)DataContext).Loaded(); };
            Unloaded += (sender, e) => { ((PanelViewModel)DataContext).Unloaded(); };
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            ViewFloorplanViewModel = (ViewFloorplanViewModel)DataContext;
        }

        private void FloorplanMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Navigation happens only on a double-click whose clicked element is bound to a
            // FloorplanLinkItemViewModel; marking the event handled stops the click from bubbling
            // further.
            if (e.ClickCount == 2 && e.OriginalSource is FrameworkElement element && element.DataContext is FloorplanLinkItemViewModel floorplanLink)
            {
                ViewFloorplanViewModel.GoToFloorplan(floorplanLink);
                e.Handled = true;
            }
        }

        private void OnMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // A negative delta means the wheel turned toward the user and zooms out; a zero or
            // positive delta zooms in.
            if (e.Delta < 0)
                ((ViewFloorplanViewModel)DataContext).ZoomOut();
            else
                ((ViewFloorplanViewModel)DataContext).ZoomIn();
        }
    }
}
