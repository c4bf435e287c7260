/*
 * Tree leaf for one configuration template, held as a GenericInfo. Its DoubleClick posts a
 * ShowDocumentRequest keyed by the node's Id, whose factory opens a ConfigurationTemplateViewModel
 * on the folder and this item.
 */
#region

using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using Lanmerel.Keep.WebApi.Model;

#endregion

namespace Lanmerel.Keep.Windows
{
	public class ConfigurationTemplatesItemNodeViewModel : ItemNodeViewModel<GenericInfo>
	{
		public ConfigurationTemplatesItemNodeViewModel(FolderInfo folder, GenericInfo item) : base(folder, item)
		{
		}

		public static ConfigurationTemplatesItemNodeViewModel Create(FolderInfo folder, GenericInfo item)
		{
			return ViewModelSource.Create(() => new ConfigurationTemplatesItemNodeViewModel(folder, item));
		}

		public virtual void DoubleClick()
		{
			Messenger.Default.Send(new ShowDocumentRequest
			{
				Key = Id,
				ViewModelFactory = async () =>
					await ConfigurationTemplateViewModel.Create(Folder, Item)
			});
		}
	}
}
