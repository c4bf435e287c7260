/*
 * Tree leaf for one card format of a folder: double-clicking posts a ShowDocumentRequest keyed by
 * this node's Id, whose factory opens a CardFormatViewModel on the folder and this item.
 */
#region

using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using Lanmerel.Keep.WebApi.Model;

#endregion

namespace Lanmerel.Keep.Windows
{
	public class CardFormatsItemNodeViewModel : ItemNodeViewModel<CardFormatInfo>
	{
		public CardFormatsItemNodeViewModel(FolderInfo folder, CardFormatInfo item) : base(folder, item)
		{
		}

		public static CardFormatsItemNodeViewModel Create(FolderInfo folder, CardFormatInfo item)
		{
			return ViewModelSource.Create(() => new CardFormatsItemNodeViewModel(folder, item));
		}

		public virtual void DoubleClick()
		{
			Messenger.Default.Send(new ShowDocumentRequest
			{
				Key = Id,
				ViewModelFactory = async () =>
					await CardFormatViewModel.Create(Folder, Item)
			});
		}
	}
}
