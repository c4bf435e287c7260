/*
 * Code-behind for a WPF view that forwards its Loaded and Unloaded events to the PanelViewModel in
 * its DataContext.
 */
using System.Windows;

namespace Lanmerel.Keep.Windows
{
    public partial class IstarControllerView
    {

        public IstarControllerView()
        {
            this.InitializeComponent();

            this.Loaded += async (sender, e) =>
            {
                // DataContext must already hold a PanelViewModel here, or the cast or call throws.
                var viewModel = (PanelViewModel)this.DataContext;
                await viewModel.Loaded();
            };

            this.Unloaded += (sender, e) =>
            {
                var viewModel = (PanelViewModel)this.DataContext;
                viewModel.Unloaded();
            };
        }
    }
}
