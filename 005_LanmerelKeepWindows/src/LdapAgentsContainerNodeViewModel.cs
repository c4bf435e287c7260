/*
 * Container node for the LDAP agents of one folder. It starts with a placeholder child, and
 * ExpandingAsync replaces that with one child per agent fetched from GlobalContext.Client, sorted
 * by CommonName. A RefreshRequired message for this folder key and LdapAgentInfo reloads it.
 * DoubleClick opens the folder's agents list document, and AddLdapAgent requests a document for a
 * new agent.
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
    public class LdapAgentsContainerNodeViewModel : ContainerNodeViewModel
    {
        /// <summary>
        /// Computed from GlobalContext.HasLdap on every read; nothing is cached.
        /// </summary>
        public bool IsEnabled => GlobalContext.HasLdap(Folder);

        /// <summary>
        /// LdapAgentsContainerNodeViewModel
        /// </summary>
        public LdapAgentsContainerNodeViewModel(FolderInfo folder)
            : base(folder)
        {
            CommonName = Lanmerel.Keep.Windows.Properties.Resources.LDAP_Agents;
            Nodes.Add(new DummyNodeViewModel()); // force the expander to show; will get replacedd upon expanding

            // register for a refresh message for our folder
            Messenger.Default.Register<RefreshRequired>(this, async (x) =>
            {
                // The node reloads only for LdapAgentInfo refreshes of this folder. Other folders
                // and types are ignored.
                if (x.FolderKey == Folder.Key && x.ForType == typeof(LdapAgentInfo))
                {
                    // The node is opened before the reload, so the new children are loaded into an
                    // expanded node.
                    IsExpanded = true;
                    await ExpandingAsync();
                }
            });
        }

        /// <summary>
        /// Create method is used by the POCO VM's locator
        /// </summary>
        public static LdapAgentsContainerNodeViewModel Create(FolderInfo folder)
        {
            return ViewModelSource.Create(() => new LdapAgentsContainerNodeViewModel(folder));
        }

        public override async Task ExpandingAsync()
        {
            try
            {
                ClearDummyNode();

                // get items
                var items = await GlobalContext.Client.GetLdapAgentsAsync(Folder);

                // All fetched agents become children, ordered by CommonName. For example, agents
                // East, Central give Central, East. Nodes is swapped for a new collection.
                Nodes = new ObservableCollection<NodeViewModel>(
                    items.OrderBy(x => x.CommonName)
                        .Select(x => LdapAgentsItemNodeViewModel.Create(Folder, x)));
            }
            catch (Exception ex)
            {
                // On failure the handled error text is shown, the node collapses, and the
                // constructor's placeholder child is added back.
                DXMessageBox.Show(GlobalContext.HandleException(ex, "FolderExplorerViewModel", "ExpandingAsync"), Lanmerel.Keep.Windows.Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
                IsExpanded = false;
                Nodes.Add(new DummyNodeViewModel());
            }
        }

        #region ModelCommands //////////////////////////////////////////////////////////////////////////////////////////
        public virtual void DoubleClick()
        {
            // The key is the list type name followed by the folder key, for example
            // LdapAgentsListViewModel7 for folder key 7. It is the same for repeated requests on
            // one folder.
            Messenger.Default.Send(new ShowDocumentRequest
            {
                Key = $"{nameof(LdapAgentsListViewModel)}{Folder.Key}",
                ViewModelFactory = async () =>
                {
                    return await LdapAgentsListViewModel.Create(Folder);
                }
            });
        }

        public void AddLdapAgent()
        {
            // Keyed by this container's Id, not null as in the groups container.
            // LdapAgentViewModel.Create(Folder) runs only when the factory is called.
            Messenger.Default.Send(new ShowDocumentRequest
            {
                Key = Id,
                ViewModelFactory = async () =>
                {
                    return await LdapAgentViewModel.Create(Folder);
                }
            });
        }
        #endregion
    }
}
