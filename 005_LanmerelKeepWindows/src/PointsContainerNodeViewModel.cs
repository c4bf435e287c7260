/*
 * Lists one panel's points beneath a tree node and loads them on demand. A placeholder child
 * stands in until ExpandingAsync drops it, fetches the points for Panel and replaces Nodes with
 * item nodes sorted by CommonName, each holding the panel. A RefreshRequired message for this
 * folder and the panel type opens the node and repeats that load. On failure the error is shown,
 * the node collapses and the placeholder returns.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Core;
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.WebApi.Wrapper;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace Lanmerel.Keep.Windows
{
    public class PointsContainerNodeViewModel : ContainerNodeViewModel
    {
        // PROPERTIES /////////////////////////////////////////////

        public BoschPanelInfo Panel { get; set; }

        // METHODS ////////////////////////////////////////////////

        public PointsContainerNodeViewModel(FolderInfo folder, BoschPanelInfo panel) : base(folder)
        {
            CommonName = Properties.Resources.Points;
            Nodes.Add(new DummyNodeViewModel());
            Panel = panel;
            Messenger.Default.Register<RefreshRequired>(this, async (x) =>
            {
                // The filter checks the folder and the panel type but not which panel is meant. A
                // panel refresh in this folder therefore reloads every subscribed points container
                // of that folder, whichever panel changed.
                if (x.FolderKey == Folder.Key && x.ForType == typeof(BoschPanelInfo))
                {
                    IsExpanded = true;
                    await ExpandingAsync();
                }
            });
        }
        public static PointsContainerNodeViewModel Create(FolderInfo folder, BoschPanelInfo panel)
        {
            return ViewModelSource.Create(() => new PointsContainerNodeViewModel(folder, panel));
        }
        public override async Task ExpandingAsync()
        {
            try
            {
                ClearDummyNode();

                var points = await GlobalContext.Client.GetBoschPointsAsync(Panel);
                Nodes = new ObservableCollection<NodeViewModel>(points.OrderBy(x => x.CommonName).Select(x => PointsItemNodeViewModel.Create(Folder, x, Panel)));
            }
            catch (Exception exception)
            {
                DXMessageBox.Show(GlobalContext.HandleException(exception, "FolderExplorerViewModel", "ExpandingAsync"), Properties.Resources.Error, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                IsExpanded = false;
                Nodes.Add(new DummyNodeViewModel());
            }
        }
    }
}
