/*
 * Tree leaf for one company generic of a folder. It is enabled only when the folder has visitor
 * management. A double-click requests a company document for this item, keyed by the node's Id.
 */
using Lanmerel.Keep.WebApi.Model;

namespace Lanmerel.Keep.Windows
{
	public class CompaniesItemNodeViewModel : ItemNodeViewModel<GenericInfo>
	{
        public bool IsEnabled { get { return GlobalContext.HasVisitorManagement(Folder); } }

        public CompaniesItemNodeViewModel(FolderInfo folder, GenericInfo item) : base(folder, item)
        {

        }

        public static CompaniesItemNodeViewModel Create(FolderInfo folder, GenericInfo item)
		{
			return DevExpress.Mvvm.POCO.ViewModelSource.Create(() => new CompaniesItemNodeViewModel(folder, item));
		}

		public virtual void DoubleClick()
		{
			DevExpress.Mvvm.Messenger.Default.Send(new ShowDocumentRequest { Key = Id, ViewModelFactory = async () => await CompanyViewModel.Create(Folder, Item) });
		}
	}
}
