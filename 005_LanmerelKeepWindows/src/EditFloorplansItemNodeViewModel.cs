/*
 * Represents one floorplan in the editing tree. Create builds it through ViewModelSource, and a
 * double click sends a ShowDocumentRequest keyed by the node's Id, whose factory opens
 * EditFloorplanViewModel for this floorplan in its folder.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using Lanmerel.Keep.WebApi.Model;

namespace Lanmerel.Keep.Windows
{
    public class EditFloorplansItemNodeViewModel : ItemNodeViewModel<FloorplanInfo>
    {
        public EditFloorplansItemNodeViewModel(FolderInfo folder, FloorplanInfo item) : base(folder, item) { }

        public static EditFloorplansItemNodeViewModel Create(FolderInfo folder, FloorplanInfo item)
        {
            return ViewModelSource.Create(() => new EditFloorplansItemNodeViewModel(folder, item));
        }

        #region Event Triggers

        public virtual void DoubleClick()
        {
            Messenger.Default.Send(new ShowDocumentRequest()
            {
                Key = Id,
                ViewModelFactory = async () => await EditFloorplanViewModel.Create(Folder, Item)
            });
        }

        #endregion
    }
}
