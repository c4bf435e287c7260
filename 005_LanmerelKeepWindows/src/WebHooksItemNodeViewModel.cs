/*
 * Leaf node for one web hook. Double-clicking asks for a WebHookViewModel document built from the
 * folder and this item.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.POCO;
using Lanmerel.Keep.WebApi.Model;

namespace Lanmerel.Keep.Windows
{
    [POCOViewModel]
    public class WebHooksItemNodeViewModel : ItemNodeViewModel<WebHookInfo>
    {
        public WebHooksItemNodeViewModel(FolderInfo folder, WebHookInfo item) : base(folder, item)
        {
        }

        public static WebHooksItemNodeViewModel Create(FolderInfo folder, WebHookInfo item)
        {
            return ViewModelSource.Create<WebHooksItemNodeViewModel>(() => new WebHooksItemNodeViewModel(folder, item));
        }

        public virtual void DoubleClick()
        {
            // Keyed by this node's Id, while the container's add command uses the container's Id.
            Messenger.Default.Send(new ShowDocumentRequest
            {
                Key = Id,
                ViewModelFactory = async () => await WebHookViewModel.Create(Folder, Item)
            });
        }
    }
}
