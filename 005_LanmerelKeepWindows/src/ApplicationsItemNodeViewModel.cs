/*
 * Represents one application in the folder tree. A double click asks for the event types list,
 * passing both the folder and this application's AppInfo to the list view model's Create.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using Lanmerel.Keep.WebApi.Model;

namespace Lanmerel.Keep.Windows
{
    public class ApplicationsItemNodeViewModel : ItemNodeViewModel<AppInfo>
    {
        public ApplicationsItemNodeViewModel(FolderInfo folder, AppInfo item) : base(folder, item) { }

        public static ApplicationsItemNodeViewModel Create(FolderInfo folder, AppInfo item)
        {
            return ViewModelSource.Create(() => new ApplicationsItemNodeViewModel(folder, item));
        }

        #region Event Triggers

        public virtual void DoubleClick()
        {
            Messenger.Default.Send(new ShowDocumentRequest()
            {
                Key = "EventTypesListViewModel" + Folder.Key,
                ViewModelFactory = async () => await EventTypesListViewModel.Create(Folder, Item)
            });
        }

        #endregion
    }
}
