/*
 * Forwards the view's Loaded and Unloaded events to its PanelViewModel data context and awaits the
 * asynchronous Loaded call.
 */
namespace Lanmerel.Keep.Windows
{
    public partial class ImportCamerasView
    {
        public ImportCamerasView()
        {
            InitializeComponent();
            Loaded += async (sender, e) =>
            {
                await ((PanelViewModel)DataContext).Loaded();
            };

            Unloaded += (sender, e) =>
            {
                ((PanelViewModel)DataContext).Unloaded();
            };
        }
    }
}
