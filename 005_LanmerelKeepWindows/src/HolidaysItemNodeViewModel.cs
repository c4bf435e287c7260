/*
 * Tree leaf for one holiday of a folder. DoubleClick posts a ShowDocumentRequest keyed by this
 * node's Id, whose factory opens a HolidayViewModel on the folder and this holiday.
 */
#region

using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using Lanmerel.Keep.WebApi.Model;

#endregion

namespace Lanmerel.Keep.Windows
{
	public class HolidaysItemNodeViewModel : ItemNodeViewModel<HolidayInfo>
	{
		public HolidaysItemNodeViewModel(FolderInfo folder, HolidayInfo item) : base(folder, item)
		{
		}
		public static HolidaysItemNodeViewModel Create(FolderInfo folder, HolidayInfo item)
		{
			return ViewModelSource.Create(() => new HolidaysItemNodeViewModel(folder, item));
		}

		public virtual void DoubleClick()
		{
			Messenger.Default.Send(new ShowDocumentRequest
			{
				Key = Id,
				ViewModelFactory = async () =>
					await HolidayViewModel.Create(Folder, Item)
			});
		}
	}
}
