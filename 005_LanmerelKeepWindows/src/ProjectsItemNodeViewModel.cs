/*
 * Tree leaf for one project generic of a folder. It is enabled only when the folder has visitor
 * management. A double-click requests a project document for this item, keyed by the node's Id.
 */
using Lanmerel.Keep.WebApi.Model;

namespace Lanmerel.Keep.Windows
{
	public class ProjectsItemNodeViewModel : ItemNodeViewModel<GenericInfo>
	{
        public bool IsEnabled { get { return GlobalContext.HasVisitorManagement(Folder); } }

        public ProjectsItemNodeViewModel(FolderInfo folder, GenericInfo item) : base(folder, item)
        {

        }

        public static ProjectsItemNodeViewModel Create(FolderInfo folder, GenericInfo item)
		{
			return DevExpress.Mvvm.POCO.ViewModelSource.Create(() => new ProjectsItemNodeViewModel(folder, item));
		}

		public virtual void DoubleClick()
		{
			DevExpress.Mvvm.Messenger.Default.Send(new ShowDocumentRequest { Key = Id, ViewModelFactory = async () => await ProjectViewModel.Create(Folder, Item) });
		}
	}
}
