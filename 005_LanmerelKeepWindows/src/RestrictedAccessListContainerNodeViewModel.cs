/*
 * Fixed tree node for a folder's restricted access list. It has no children, so ExpandingAsync
 * finishes at once. The node is enabled only when the folder has visitor management. A
 * double-click sends a request for the list document, keyed by a fixed prefix plus the folder key,
 * so each folder gets its own key.
 */
using Lanmerel.Keep.WebApi.Model;
using System;
using System.Threading.Tasks;

namespace Lanmerel.Keep.Windows
{
	public class RestrictedAccessListContainerNodeViewModel : ContainerNodeViewModel
    {

		protected RestrictedAccessListContainerNodeViewModel(FolderInfo folder) : base(folder)
        {
			CommonName = Properties.Resources.Restricted_Access;
		}

        public bool IsEnabled { get { return GlobalContext.HasVisitorManagement(Folder); } }

        public static RestrictedAccessListContainerNodeViewModel Create(FolderInfo folder)
		{
			return DevExpress.Mvvm.POCO.ViewModelSource.Create(() => new RestrictedAccessListContainerNodeViewModel(folder));
		}

		public override Task ExpandingAsync()
		{
			return Task.CompletedTask;
		}

        public virtual void DoubleClick()
        {
            DevExpress.Mvvm.Messenger.Default.Send(new ShowDocumentRequest { Key = "RestrictedAccessListViewModel" + Folder.Key, ViewModelFactory = async () => await RestrictedAccessListViewModel.Create(Folder) });
        }
    }
}
