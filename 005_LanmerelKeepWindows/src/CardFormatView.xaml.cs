/*
 * Passes the control's Loaded and Unloaded events to the PanelViewModel that must be its
 * DataContext when they fire.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Effects;

namespace Lanmerel.Keep.Windows
{
    public partial class CardFormatView : UserControl
    {
        public CardFormatView()
        {
            InitializeComponent();

            Loaded += async (sender, e) => await ((PanelViewModel)DataContext).Loaded();
            Unloaded += (sender, e) => ((PanelViewModel)DataContext).Unloaded();
        }
    }
}
