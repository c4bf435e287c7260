/*
 * Tree leaf for one elevator access level of a folder. DoubleClick posts a ShowDocumentRequest
 * keyed by this node's Id, whose factory opens an ElevatorAccessLevelViewModel on the folder and
 * this level.
 */
#region

using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using Lanmerel.Keep.WebApi.Model;

#endregion

namespace Lanmerel.Keep.Windows
{
	public class ElevatorAccessItemNodeViewModel : ItemNodeViewModel<ElevatorAccessLevelInfo>
	{
		public ElevatorAccessItemNodeViewModel(FolderInfo folder, ElevatorAccessLevelInfo item) : base(folder, item)
		{
		}

		public static ElevatorAccessItemNodeViewModel Create(FolderInfo folder, ElevatorAccessLevelInfo item)
		{
			return ViewModelSource.Create(() => new ElevatorAccessItemNodeViewModel(folder, item));
		}

		public virtual void DoubleClick()
		{
			Messenger.Default.Send(new ShowDocumentRequest
			{
				Key = Id,
				ViewModelFactory = async () =>
					await ElevatorAccessLevelViewModel.Create(Folder, Item)
			});
		}
	}
}
