/*
 * Represents one custom form, a GenericInfo record, in the folder tree. IsEnabled is evaluated
 * from GlobalContext.HasCustomForms on each read, as in the container node. A double click asks
 * for a CustomFormViewModel for the folder and this item, keyed by the node's Id.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using Lanmerel.Keep.WebApi;
using Lanmerel.Keep.WebApi.Model;

namespace Lanmerel.Keep.Windows
{
    public class CustomFormsItemNodeViewModel : ItemNodeViewModel<GenericInfo>
    {
        public CustomFormsItemNodeViewModel(FolderInfo folder, GenericInfo item) : base(folder, item) { }

        public static CustomFormsItemNodeViewModel Create(FolderInfo folder, GenericInfo item)
        {
            return ViewModelSource.Create(() => new CustomFormsItemNodeViewModel(folder, item));
        }

        public bool IsEnabled => GlobalContext.HasCustomForms(Folder);

        #region Event Triggers

        public virtual void DoubleClick()
        {
            Messenger.Default.Send(new ShowDocumentRequest()
            {
                Key = Id,
                ViewModelFactory = async () => await CustomFormViewModel.Create(Folder, Item)
            });
        }

        #endregion
    }
}
