/*
 * Code-behind that forwards this control's WPF Loaded and Unloaded events to the PanelViewModel
 * set as its DataContext.
 */
using System.Windows;
using System.Windows.Controls;

namespace Lanmerel.Keep.Windows {
	/// <summary>
	/// Interaction logic for IntrusionPanelView.xaml
	/// </summary>
	public partial class IntrusionPanelView : UserControl {
		public IntrusionPanelView() {
			InitializeComponent();
			Loaded += async (sender, e) => {
				// DataContext must already be a PanelViewModel when these events fire, or the cast
				// throws.
				await ( ( PanelViewModel ) DataContext ).Loaded();
			};

			Unloaded += (sender, e) => {
				( ( PanelViewModel ) DataContext ).Unloaded();
			};
		}
	}
}
