/*
 * Code-behind that shows the Cameras and Views elements when any video player plugin is registered
 * and forwards Loaded and Unloaded to the PanelViewModel in its DataContext.
 */
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Core;
using Lanmerel.Keep.WebApi.Model;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// Interaction logic for OutputView.xaml
    /// </summary>
    public partial class OutputView : UserControl
    {
        public OutputView()
        {
            InitializeComponent();
            // Without plugins, both elements keep whatever visibility the XAML gives them.
            if(GlobalContext.VideoPlayerPlugins.Any())
            {
                Cameras.Visibility = Visibility.Visible;
                Views.Visibility = Visibility.Visible;
            }
            // The as cast yields null for any other DataContext, and the call then throws.
            Loaded += async (sender, e) => await (this.DataContext as PanelViewModel).Loaded();
            Unloaded += (sender, e) => (this.DataContext as PanelViewModel).Unloaded();
        }
    }
}
