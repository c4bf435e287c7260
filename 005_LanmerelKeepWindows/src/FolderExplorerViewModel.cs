/*
 * Folder explorer panel whose tree starts from a single root instance node. Create builds the
 * panel through the POCO factory and fills the tree straight away, because Initialize does no
 * work. Folders is a read-only view over the same list, so added nodes appear in it. Close walks
 * the whole tree and unregisters each node from RefreshRequired messages.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using Lanmerel.Keep.Dorvevia.Actions;
using Lanmerel.Keep.Windows.Properties;
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.WebApi.Wrapper;
using System.Collections.Concurrent;
using System.Collections.ObjectModel;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace Lanmerel.Keep.Windows
{
    public class FolderExplorerViewModel : PanelViewModel
    {
        private readonly ObservableCollection<NodeViewModel> folders = new ObservableCollection<NodeViewModel>();
        private ReadOnlyObservableCollection<NodeViewModel> readOnlyFolders;

        protected FolderExplorerViewModel()
        {
            Key = "FolderExplorerView";
        }

        public static Task<FolderExplorerViewModel> Create()
        {
            var vm = ViewModelSource.Create<FolderExplorerViewModel>();
            vm.Caption = Resources.Folder_Explorer;
            vm.LoadData();
            return Task.FromResult(vm);
        }

        public void LoadData()
        {
            // Each call adds another root node, so LoadData runs once, from Create.
            folders.Add(InstanceNodeViewModel.Create(GlobalContext.RootInstance, GlobalContext.GetLicense(GlobalContext.RootInstance)));
        }

        protected override Task Initialize()
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// The wrapper is built on first read and reused; it reflects later changes to folders.
        /// </summary>
        public virtual ReadOnlyObservableCollection<NodeViewModel> Folders => readOnlyFolders ?? (readOnlyFolders = new ReadOnlyObservableCollection<NodeViewModel>(folders));

        public override void Close()
        {
            UnregisterNodes(folders);
            base.Close();
        }

        public static void UnregisterNodes(ObservableCollection<NodeViewModel> nodes)
        {
            // Depth-first: each node is unregistered, then all of its children, down to the
            // leaves.
            foreach (var node in nodes)
            {
                Messenger.Default.Unregister<RefreshRequired>(node);
                UnregisterNodes(node.Nodes);
            }
        }
    }
}
