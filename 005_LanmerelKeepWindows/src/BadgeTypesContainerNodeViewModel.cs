/*
 * Presents a folder's badge types as a tree branch that loads on demand. The constructor adds one
 * DummyNodeViewModel and subscribes to RefreshRequired for BadgeTypeInfo in this folder.
 * ExpandingAsync loads the list from GlobalContext.Client and rebuilds Nodes in CommonName order.
 * A double click opens the folder's badge type list, and AddBadgeType opens an editor keyed by
 * this node's Id.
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
    public class BadgeTypesContainerNodeViewModel : ContainerNodeViewModel
    {
        public BadgeTypesContainerNodeViewModel(FolderInfo folder) : base(folder)
        {
            CommonName = Properties.Resources.Badge_Types;

            Nodes.Add(new DummyNodeViewModel());

            Messenger.Default.Register<RefreshRequired>(this, async x =>
            {
                if (x.FolderKey == Folder.Key && x.ForType == typeof(BadgeTypeInfo))
                {
                    // IsExpanded is set before the reload, so a successful reload leaves the
                    // branch open; a failed one collapses it again in the catch block.
                    IsExpanded = true;
                    await ExpandingAsync();
                }
            });
        }

        public static BadgeTypesContainerNodeViewModel Create(FolderInfo folder)
        {
            return ViewModelSource.Create(() => new BadgeTypesContainerNodeViewModel(folder));
        }

        #region ExpandingAsync

        public override async Task ExpandingAsync()
        {
            try
            {
                ClearDummyNode();

                var badgeTypesInfo = await GlobalContext.Client.GetBadgeTypesAsync(Folder);
                // A new collection replaces Nodes rather than adding to it, so reloads do not pile
                // up duplicate children.
                Nodes = new ObservableCollection<NodeViewModel>(badgeTypesInfo.OrderBy(x => x.CommonName).Select(x => BadgeTypesItemNodeViewModel.Create(Folder, x)));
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
                Key = "BadgeTypesListViewModel" + Folder.Key,
                ViewModelFactory = async () => await BadgeTypesListViewModel.Create(Folder)
            });
        }

        public void AddBadgeType()
        {
            Messenger.Default.Send(new ShowDocumentRequest()
            {
                Key = Id,
                ViewModelFactory = async () => await BadgeTypeViewModel.Create(Folder, null)
            });
        }

        #endregion
    }
}
