/*
 * Wraps one alarm definition as a leaf in the folder tree. Create builds it through
 * ViewModelSource, and a double click sends a ShowDocumentRequest keyed by the node's Id, whose
 * factory opens that definition for the folder.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using Lanmerel.Keep.WebApi.Model;

namespace Lanmerel.Keep.Windows
{
    public class AlarmDefinitionsItemNodeViewModel : ItemNodeViewModel<AlarmDefinitionInfo>
    {
        public AlarmDefinitionsItemNodeViewModel(FolderInfo folder, AlarmDefinitionInfo item) : base(folder, item) { }

        public static AlarmDefinitionsItemNodeViewModel Create(FolderInfo folder, AlarmDefinitionInfo item)
        {
            return ViewModelSource.Create(() => new AlarmDefinitionsItemNodeViewModel(folder, item));
        }

        #region Event Triggers

        public virtual void DoubleClick()
        {
            Messenger.Default.Send(new ShowDocumentRequest()
            {
                Key = Id,
                ViewModelFactory = async () => await AlarmDefinitionViewModel.Create(Folder, Item)
            });
        }

        #endregion
    }
}
