/*
 * Leaf node wrapping one ExecuteProcedureActionInfo of a folder, created by the execute-procedures
 * container after filtering alarm actions. Double-clicking sends a ShowDocumentRequest whose
 * factory builds the procedure editor for this folder and this action.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;

using Lanmerel.Keep.WebApi.Model;

using System;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// ExecuteProceduresItemNodeViewModel
    /// </summary>
    public class ExecuteProceduresItemNodeViewModel : ItemNodeViewModel<ExecuteProcedureActionInfo>
    {
        public ExecuteProceduresItemNodeViewModel(FolderInfo folder, ExecuteProcedureActionInfo item)
            : base(folder, item)
        {
        }

        public static ExecuteProceduresItemNodeViewModel Create(FolderInfo folder, ExecuteProcedureActionInfo item)
        {
            return ViewModelSource.Create(() => new ExecuteProceduresItemNodeViewModel(folder, item));
        }

        #region ModelCommands //////////////////////////////////////////////////////////////////////////////////////////
        public virtual void DoubleClick()
        {
            // The node's Id is used as the key, so the same action gives the same key each time.
            // Building the editor is deferred until the factory is called.
            Messenger.Default.Send(new ShowDocumentRequest
            {
                Key = Id,
                ViewModelFactory = async () =>
                {
                    return await ExecuteProcedureViewModel.Create(Folder, Item);
                }
            });
        }
        #endregion
    }
}
