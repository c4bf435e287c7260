/*
 * Leaf node for one GroupInfo of a folder, created by the groups container when it loads.
 * Double-clicking sends a ShowDocumentRequest, keyed by this node's Id, whose factory builds the
 * group editor for this folder and group.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;

using Lanmerel.Keep.WebApi.Model;


namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// GroupsItemNodeViewModel
    /// </summary>
    public class GroupsItemNodeViewModel : ItemNodeViewModel<GroupInfo>
    {
        public GroupsItemNodeViewModel(FolderInfo folder, GroupInfo item)
            : base(folder, item)
        {
        }

        public static GroupsItemNodeViewModel Create(FolderInfo folder, GroupInfo item)
        {
            return ViewModelSource.Create(() => new GroupsItemNodeViewModel(folder, item));
        }

        #region ModelCommands //////////////////////////////////////////////////////////////////////////////////////////
        public virtual void DoubleClick()
        {
            // The editor view model is created only when the receiver calls ViewModelFactory.
            Messenger.Default.Send(new ShowDocumentRequest
            {
                Key = Id,
                ViewModelFactory = async () =>
                {
                    return await GroupViewModel.Create(Folder, Item);
                }
            });
        }
        #endregion
    }
}
