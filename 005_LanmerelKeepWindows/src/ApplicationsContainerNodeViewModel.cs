/*
 * Lists a folder's applications as a tree branch that loads on demand. It holds a placeholder
 * child until the first expand, then fetches through GlobalContext.Client and replaces Nodes with
 * sorted item nodes. A RefreshRequired subscription reopens and reloads the branch when a refresh
 * for AppInfo in this folder arrives.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Core;
using Lanmerel.Keep.WebApi.Model;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace Lanmerel.Keep.Windows
{
    public class ApplicationsContainerNodeViewModel : ContainerNodeViewModel
    {
        public ApplicationsContainerNodeViewModel(FolderInfo folder) : base(folder)
        {
            CommonName = Properties.Resources.Applications;

            Nodes.Add(new DummyNodeViewModel());

            Messenger.Default.Register<RefreshRequired>(this, async x =>
            {
                if (x.FolderKey == Folder.Key && x.ForType == typeof(AppInfo))
                {
                    IsExpanded = true;
                    // ExpandingAsync catches errors from the fetch itself and shows them, so this
                    // async handler needs no try block of its own.
                    await ExpandingAsync();
                }
            });
        }

        public static ApplicationsContainerNodeViewModel Create(FolderInfo folder)
        {
            return ViewModelSource.Create(() => new ApplicationsContainerNodeViewModel(folder));
        }

        #region ExpandingAsync

        public override async Task ExpandingAsync()
        {
            try
            {
                // This call runs before the fetch. If the fetch fails, the catch block puts a
                // DummyNodeViewModel back.
                ClearDummyNode();

                var appInfos = await GlobalContext.Client.GetAppsAsync(Folder);
                Nodes = new ObservableCollection<NodeViewModel>(appInfos.OrderBy(x => x.CommonName).Select(x => ApplicationsItemNodeViewModel.Create(Folder, x)));
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(GlobalContext.HandleException(ex, nameof(FolderExplorerViewModel), nameof(ExpandingAsync)), Properties.Resources.Error, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                IsExpanded = false;
                Nodes.Add(new DummyNodeViewModel());
            }
        }

        #endregion

        #region Event Triggers

        public virtual void DoubleClick()
        {
            Messenger.Default.Send(new ShowDocumentRequest()
            {
                Key = "ApplicationsListViewModel" + Folder.Key,
                ViewModelFactory = async () => await ApplicationsListViewModel.Create(Folder)
            });
        }

        #endregion
    }
}
