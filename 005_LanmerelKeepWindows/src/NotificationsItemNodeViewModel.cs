/*
 * Leaf node wrapping one NotificationActionInfo of a folder, created by the notifications
 * container after it filters the alarm actions. Double-clicking sends a ShowDocumentRequest whose
 * factory builds the notification editor for this folder and this action.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;

using Lanmerel.Keep.WebApi.Model;


namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// NotificationsItemNodeViewModel
    /// </summary>
    public class NotificationsItemNodeViewModel : ItemNodeViewModel<NotificationActionInfo>
    {
        public NotificationsItemNodeViewModel(FolderInfo folder, NotificationActionInfo item)
            : base(folder, item)
        {
        }

        public static NotificationsItemNodeViewModel Create(FolderInfo folder, NotificationActionInfo item)
        {
            return ViewModelSource.Create(() => new NotificationsItemNodeViewModel(folder, item));
        }

        #region ModelCommands //////////////////////////////////////////////////////////////////////////////////////////
        public virtual void DoubleClick()
        {
            // The node's Id is the key, so the same notification sends the same key each time.
            // Building the editor is deferred until the factory runs.
            Messenger.Default.Send(new ShowDocumentRequest
            {
                Key = Id,
                ViewModelFactory = async () =>
                {
                    return await NotificationViewModel.Create(Folder, Item);
                }
            });
        }
        #endregion
    }
}
