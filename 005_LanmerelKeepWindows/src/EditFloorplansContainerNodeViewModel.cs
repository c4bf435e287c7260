/*
 * Presents a folder's floorplans as a tree branch for editing that loads on demand. It starts with
 * one DummyNodeViewModel, and ExpandingAsync replaces Nodes with EditFloorplansItemNodeViewModel
 * children fetched from GlobalContext.Client and sorted by CommonName. A RefreshRequired naming
 * this folder and FloorplanInfo reopens and reloads the branch. DoubleClick opens the folder's
 * floorplan list, and AddFloorplan opens EditFloorplanViewModel for the folder with no item.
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
    public class EditFloorplansContainerNodeViewModel : ContainerNodeViewModel
    {
        public EditFloorplansContainerNodeViewModel(FolderInfo folder) : base(folder)
        {
            CommonName = Properties.Resources.Edit_Floorplans;

            Nodes.Add(new DummyNodeViewModel());

            Messenger.Default.Register<RefreshRequired>(this, async x =>
            {
                // The match is on Folder.Key, so each registered container of this class whose
                // folder key equals the message's FolderKey reloads.
                if (x.FolderKey == Folder.Key && x.ForType == typeof(FloorplanInfo))
                {
                    IsExpanded = true;
                    await ExpandingAsync();
                }
            });
        }

        public static EditFloorplansContainerNodeViewModel Create(FolderInfo folder)
        {
            return ViewModelSource.Create(() => new EditFloorplansContainerNodeViewModel(folder));
        }

        #region ExpandingAsync

        public override async Task ExpandingAsync()
        {
            try
            {
                ClearDummyNode();

                var floorplanInfo = await GlobalContext.Client.GetFloorplansAsync(Folder);
                // OrderBy is stable, so floorplans with equal CommonName values keep the order the
                // client returned them in.
                Nodes = new ObservableCollection<NodeViewModel>(floorplanInfo.OrderBy(x => x.CommonName).Select(x => EditFloorplansItemNodeViewModel.Create(Folder, x)));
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
                Key = "EditFloorplansListViewModel" + Folder.Key,
                ViewModelFactory = async () => await EditFloorplansListViewModel.Create(Folder)
            });
        }

        public void AddFloorplan()
        {
            Messenger.Default.Send(new ShowDocumentRequest()
            {
                Key = Id,
                ViewModelFactory = async () => await EditFloorplanViewModel.Create(Folder)
            });
        }

        #endregion
    }
}
