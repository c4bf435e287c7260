/*
 * Tree leaf for one schedule of a folder. DoubleClick posts a ShowDocumentRequest keyed by this
 * node's Id, whose factory opens a ScheduleViewModel on the folder and this schedule.
 */
#region

using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using Lanmerel.Keep.WebApi.Model;

#endregion

namespace Lanmerel.Keep.Windows
{
	public class SchedulesItemNodeViewModel : ItemNodeViewModel<ScheduleInfo>
	{
		public SchedulesItemNodeViewModel(FolderInfo folder, ScheduleInfo item) : base(folder, item)
		{
		}

		public static SchedulesItemNodeViewModel Create(FolderInfo folder, ScheduleInfo item)
		{
			return ViewModelSource.Create(() => new SchedulesItemNodeViewModel(folder, item));
		}

		public virtual void DoubleClick()
		{
			Messenger.Default.Send(new ShowDocumentRequest
			{
				Key = Id,
				ViewModelFactory = async () =>
					await ScheduleViewModel.Create(Folder, Item)
			});
		}
	}
}
