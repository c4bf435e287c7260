/*
 * Code-behind that forwards the control's Loaded and Unloaded events to the data context, cast to
 * PanelViewModel, and swallows mouse-wheel and Up/Down key input in the preview phase.
 */
using System.Windows.Controls;
using System.Windows.Input;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// Interaction logic for KioskControllerView.xaml
    /// </summary>
    public partial class KioskControllerView : UserControl
    {
        public KioskControllerView()
        {
            InitializeComponent();
            Loaded += async (sender, e) => await ((PanelViewModel)DataContext).Loaded();
            Unloaded += (sender, e) => ((PanelViewModel)DataContext).Unloaded();
        }
        /// <summary>
        /// Marking the preview event handled stops the wheel from reaching child elements, so it
        /// cannot scroll or change them.
        /// </summary>
        void OnPreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// Only Up and Down are swallowed; every other key passes through.
        /// </summary>
        void OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Up || e.Key == Key.Down)
                e.Handled = true;
        }
    }
}
