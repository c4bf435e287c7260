/*
 * Tree nodes for the access levels of one folder. The container shows a placeholder until it is
 * expanded, then fetches the folder's access levels and lists one item node for each.
 * Double-clicks and the add command send ShowDocumentRequest messages whose factories build the
 * list or editor view models on demand.
 */
using Lanmerel.Keep.WebApi.Model;
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Lanmerel.Keep.Windows.Properties;
using System;
using DevExpress.Xpf.Core;
using System.Windows;

namespace Lanmerel.Keep.Windows
{
    public class AccessLevelsContainerNodeViewModel : ContainerNodeViewModel
    {
        public AccessLevelsContainerNodeViewModel(FolderInfo folder) : base(folder)
        {
            CommonName = Resources.Access_Levels;
            // The placeholder lets the tree offer expansion before anything is loaded;
            // ExpandingAsync removes it.
            Nodes.Add(new DummyNodeViewModel());
            // A refresh for this folder's access levels forces the node open and reloads it, so a
            // change made elsewhere shows up here.
            this.Register<RefreshRequired>(async x =>
            {
                if (x.FolderKey == Folder.Key)
                {
                    if (x.ForType == typeof(AccessLevelInfo))
                    {
                        IsExpanded = true;
                        await ExpandingAsync();
                    }
                }
            });
        }
        
        public static AccessLevelsContainerNodeViewModel Create(FolderInfo folder)
        {
            return ViewModelSource.Create(() => new AccessLevelsContainerNodeViewModel(folder));
        }

        public override async Task ExpandingAsync()
        {
            try
            {
                ClearDummyNode();
                IEnumerable<AccessLevelInfo> income = await GlobalContext.Client.GetAccessLevelsAsync(Folder);
                // The whole collection is replaced rather than merged, ordered by name: levels "B"
                // and "A" become A, B.
                Nodes = new ObservableCollection<NodeViewModel>(income.OrderBy(x => x.CommonName).Select(x => AccessLevelsItemNodeViewModel.Create(Folder, x)));
            }
            catch (Exception e)
            {
                DXMessageBox.Show(GlobalContext.HandleException(e, nameof(FolderExplorerViewModel), "ExpandingAsync"), Resources.Error, MessageBoxButton.OK,
                                                            MessageBoxImage.Error, MessageBoxResult.OK);
                // Collapsing and putting the placeholder back lets the user expand again to retry
                // the load.
                IsExpanded = false;
                Nodes.Add(new DummyNodeViewModel());
            }
        }

        public virtual void DoubleClick()
        {
            // Keying by the list type plus the folder key gives one list document per folder.
            Messenger.Default.Send(new ShowDocumentRequest { Key = $"{nameof(AccessLevelsListViewModel)}{Folder.Key}", ViewModelFactory = async () => await AccessLevelsListViewModel.Create(Folder) });
        }

        public void AddAccessLevel()
        {
            // A null item asks the editor for a new access level; the document key is this
            // container's Id.
            Messenger.Default.Send(new ShowDocumentRequest { Key = Id, ViewModelFactory = async () => await AccessLevelViewModel.Create(Folder, null)});
        }
    }

    public class AccessLevelsItemNodeViewModel : ItemNodeViewModel<AccessLevelInfo>
    {
        public AccessLevelsItemNodeViewModel(FolderInfo folder, AccessLevelInfo item) : base(folder, item) { }

        public static AccessLevelsItemNodeViewModel Create(FolderInfo folder, AccessLevelInfo item)
        {
            return ViewModelSource.Create(() => new AccessLevelsItemNodeViewModel(folder, item));
        }
        
        public virtual void DoubleClick()
        {
            Messenger.Default.Send(new ShowDocumentRequest { Key = Id, ViewModelFactory = async () => await AccessLevelViewModel.Create(Folder, Item)});
        }
    }
}
