/*
 * Code-behind for the input view: it shows the Cameras and Views elements when
 * GlobalContext.VideoPlayerPlugins has any entries, and forwards Loaded and Unloaded to the
 * PanelViewModel in its DataContext.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Lanmerel.Keep.Windows
{
    public partial class InputView : UserControl
    {
        public InputView()
        {
            InitializeComponent();

            if (GlobalContext.VideoPlayerPlugins.Any())
            {
                Cameras.Visibility = Visibility.Visible;
                Views.Visibility = Visibility.Visible;
            }

            Loaded += async (sender, e) => await ((PanelViewModel)DataContext).Loaded();
            Unloaded += (sender, e) => ((PanelViewModel)DataContext).Unloaded();
        }
    }
}
