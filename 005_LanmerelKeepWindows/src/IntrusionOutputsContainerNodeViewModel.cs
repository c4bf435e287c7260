/*
 * Lists one panel's outputs beneath a tree node and loads them on demand. The constructor adds a
 * placeholder child and subscribes to RefreshRequired messages; a message for this folder and the
 * panel type opens the node and reloads it. ExpandingAsync drops the placeholder, fetches the
 * panel's outputs and replaces Nodes with item nodes sorted by name, each holding the panel. On
 * failure it shows the error, collapses the node and restores the placeholder.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Core;
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.WebApi.Wrapper;
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Threading.Tasks;

namespace Lanmerel.Keep.Windows
{
    public class IntrusionOutputsContainerNodeViewModel : ContainerNodeViewModel
    {
        // PROPERTIES /////////////////////////////////////////////

        public BoschPanelInfo Panel { get; set; }

        // METHODS ////////////////////////////////////////////////

        public IntrusionOutputsContainerNodeViewModel(FolderInfo folder, BoschPanelInfo panel) : base(folder)
        {
            CommonName = Properties.Resources.Outputs;
            Nodes.Add(new DummyNodeViewModel());
            Panel = panel;
            Messenger.Default.Register<RefreshRequired>(this, async (x) =>
            {
                if (x.FolderKey == Folder.Key && x.ForType == typeof(BoschPanelInfo))
                {
                    IsExpanded = true;
                    await ExpandingAsync();
                }
            });
        }
        public static IntrusionOutputsContainerNodeViewModel Create(FolderInfo folder, BoschPanelInfo panel)
        {
            return ViewModelSource.Create(() => new IntrusionOutputsContainerNodeViewModel(folder, panel));
        }
        public override async Task ExpandingAsync()
        {
            try
            {
                ClearDummyNode();

                var outputs = await GlobalContext.Client.GetBoschOutputsAsync(Panel);
                // Nodes is replaced rather than appended to, so a reload triggered by a refresh
                // message does not duplicate children. For example, outputs named "Siren" and
                // "Bell" are listed as Bell, then Siren.
                Nodes = new ObservableCollection<NodeViewModel>(outputs.OrderBy(x => x.CommonName).Select(x => IntrusionOutputsItemNodeViewModel.Create(Folder, x, Panel)));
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
