/*
 * Container node for the execute-procedure actions of one folder. It starts with a placeholder
 * child, and ExpandingAsync replaces that with one child per ExecuteProcedureActionInfo found
 * among the folder's alarm actions, sorted by CommonName. A RefreshRequired message for this
 * folder key and that type expands the node and reloads it. AddExecuteProcedure requests a
 * document for a new procedure action.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Core;

using Lanmerel.Keep.WebApi.Model;

using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace Lanmerel.Keep.Windows
{
    public class ExecuteProceduresContainerNodeViewModel : ContainerNodeViewModel
    {
        /// <summary>
        /// ExecuteProceduresContainerNodeViewModel
        /// </summary>
        public ExecuteProceduresContainerNodeViewModel(FolderInfo folder)
            : base(folder)
        {
            CommonName = Lanmerel.Keep.Windows.Properties.Resources.Execute_Procedures;
            Nodes.Add(new DummyNodeViewModel()); // force the expander to show; will get replacedd upon expanding

            // register for a refresh message for our folder
            Messenger.Default.Register<RefreshRequired>(this, async (x) =>
            {
                // The node reacts only when both the folder key and the item type match. Refreshes
                // for other action kinds in the same folder do not reload this node.
                if (x.FolderKey == Folder.Key && x.ForType == typeof(ExecuteProcedureActionInfo))
                {
                    // The node is expanded first, so the reload below runs with the node already
                    // open.
                    IsExpanded = true;
                    await ExpandingAsync();
                }
            });
        }

        /// <summary>
        /// Create method is used by the POCO VM's locator
        /// </summary>
        public static ExecuteProceduresContainerNodeViewModel Create(FolderInfo folder)
        {
            return ViewModelSource.Create(() => new ExecuteProceduresContainerNodeViewModel(folder));
        }

        public override async Task ExpandingAsync()
        {
            try
            {
                ClearDummyNode();

                // get items
                var items = await GlobalContext.Client.GetAlarmActionsAsync(Folder);

                // GetAlarmActionsAsync returns actions of several kinds, and OfType keeps only
                // execute-procedure actions. For example, [notification N, procedure P2, procedure
                // P1] yields children P1, P2.
                Nodes = new ObservableCollection<NodeViewModel>(
                    items.OfType<ExecuteProcedureActionInfo>()
                        .OrderBy(x => x.CommonName)
                        .Select(x => ExecuteProceduresItemNodeViewModel.Create(Folder, x)));
            }
            catch (Exception ex)
            {
                // On failure the handled error text is shown in a message box, the node is
                // collapsed, and the constructor's placeholder child is added back.
                DXMessageBox.Show(GlobalContext.HandleException(ex, "FolderExplorerViewModel", "ExpandingAsync"), Lanmerel.Keep.Windows.Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
                IsExpanded = false;
                Nodes.Add(new DummyNodeViewModel());
            }
        }

        #region ModelCommands //////////////////////////////////////////////////////////////////////////////////////////
        public void AddExecuteProcedure()
        {
            // The document is keyed by this container's Id.
            // ExecuteProcedureViewModel.Create(Folder) runs only when ViewModelFactory is invoked.
            Messenger.Default.Send(new ShowDocumentRequest
            {
                Key = Id,
                ViewModelFactory = async () =>
                {
                    return await ExecuteProcedureViewModel.Create(Folder);
                }
            });
        }
        #endregion
    }
}
