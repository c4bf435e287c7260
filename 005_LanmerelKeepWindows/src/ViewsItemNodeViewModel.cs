/*
 * Tree leaf for one view generic of a folder. It is enabled only when the folder's licence allows
 * at least one camera. A double-click requests a view document for this item, keyed by the node's
 * Id.
 */
using Lanmerel.Keep.WebApi.Model;

namespace Lanmerel.Keep.Windows
{
	public class ViewsItemNodeViewModel : ItemNodeViewModel<GenericInfo>
	{
        public bool IsEnabled { get { return GlobalContext.GetLicenseCameraCount(Folder) > 0; } }

        public ViewsItemNodeViewModel(FolderInfo folder, GenericInfo item) : base(folder, item)
        {

        }

        public static ViewsItemNodeViewModel Create(FolderInfo folder, GenericInfo item)
		{
			return DevExpress.Mvvm.POCO.ViewModelSource.Create(() => new ViewsItemNodeViewModel(folder, item));
		}

		public virtual void DoubleClick()
		{
			DevExpress.Mvvm.Messenger.Default.Send(new ShowDocumentRequest { Key = Id, ViewModelFactory = async () => await ViewViewModel.Create(Folder, Item) });
		}
	}
}
