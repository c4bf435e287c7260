/*
 * Leaf node for one user. Double-clicking asks for a document that loads the person linked to this
 * user and wraps it in a PersonViewModel.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.POCO;
using Lanmerel.Keep.WebApi.Model;

namespace Lanmerel.Keep.Windows
{
    [POCOViewModel]
    public class UsersItemNodeViewModel : ItemNodeViewModel<UserInfo>
    {
        public UsersItemNodeViewModel(FolderInfo folder, UserInfo item) : base(folder, item)
        {
        }

        public static UsersItemNodeViewModel Create(FolderInfo folder, UserInfo item)
        {
            return ViewModelSource.Create<UsersItemNodeViewModel>(() => new UsersItemNodeViewModel(folder, item));
        }

        public virtual void DoubleClick()
        {
            // Keyed by this node's Id.
            Messenger.Default.Send(new ShowDocumentRequest
            {
                Key = Id,
                ViewModelFactory = async () =>
                {
                    // The person lookup runs only when the factory is invoked, not when the node
                    // is double-clicked or created.
                    var person = await GlobalContext.Client.GetPersonByUserAsync(Item);
                    return await PersonViewModel.Create(Folder, person, true);
                }
            });
        }
    }
}
