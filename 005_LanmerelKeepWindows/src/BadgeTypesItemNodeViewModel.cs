/*
 * Represents one badge type in the folder tree. A double click sends a ShowDocumentRequest keyed
 * by this node's Id, whose factory builds a BadgeTypeViewModel for the folder and this item when
 * the request is handled.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using Lanmerel.Keep.WebApi.Model;

namespace Lanmerel.Keep.Windows
{
    public class BadgeTypesItemNodeViewModel : ItemNodeViewModel<BadgeTypeInfo>
    {
        public BadgeTypesItemNodeViewModel(FolderInfo folder, BadgeTypeInfo item) : base(folder, item) { }

        public static BadgeTypesItemNodeViewModel Create(FolderInfo folder, BadgeTypeInfo item)
        {
            return ViewModelSource.Create(() => new BadgeTypesItemNodeViewModel(folder, item));
        }

        #region Event Triggers

        public virtual void DoubleClick()
        {
            Messenger.Default.Send(new ShowDocumentRequest()
            {
                Key = Id,
                ViewModelFactory = async () => await BadgeTypeViewModel.Create(Folder, Item)
            });
        }

        #endregion
    }
}
