using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using Lanmerel.Keep.WebApi.Model;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// Represents TriggersAndProcedures item node view model.
    /// </summary>
    public class TriggersAndProceduresItemNodeViewModel : ItemNodeViewModel<HgProcedureInfo>
    {
        /// <summary>
        /// Class constructor.
        /// </summary>
        /// <param name="folder">Folder.</param>
        /// <param name="item">Item.</param>
        public TriggersAndProceduresItemNodeViewModel(FolderInfo folder, HgProcedureInfo item) : base(folder, item)
        {
        }

        /// <summary>
        /// Creates new instance.
        /// </summary>
        /// <param name="folder">Folder.</param>
        /// <param name="item">Item.</param>
        /// <returns>New instance.</returns>
        public static TriggersAndProceduresItemNodeViewModel Create(FolderInfo folder, HgProcedureInfo item)
        {
            // The POCO proxy turns the virtual DoubleClick into a bindable command.
            return ViewModelSource.Create(() => new TriggersAndProceduresItemNodeViewModel(folder, item));
        }

        /// <summary>
        /// Handles double click.
        /// </summary>
        public virtual void DoubleClick()
        {
            // The item Id is the document key, so each procedure maps to its own editor document.
            Messenger.Default.Send(new ShowDocumentRequest()
            {
                Key = this.Id,
                ViewModelFactory = async () =>
                {
                    // Passing the existing item opens it for editing, where null would create a
                    // new one.
                    return await TriggerAndProcedureViewModel.Create(this.Folder, this.Item);
                }
            });
        }
    }
}
