/*
 * On double-click, asks the server for the input's objects connected as "Downstream" and keeps the
 * one downstream among them. It then sends a show-document request on the default messenger, keyed
 * by this node's Id, whose factory builds the input editor from folder, downstream and input. If
 * the lookup fails, the error is traced and no document opens.
 */
using Lanmerel.Keep.WebApi.Model;
using DevExpress.Mvvm.POCO;
using System;
using System.Linq;
using DevExpress.Mvvm;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// Tree leaf for a Dorvevia input; double-clicking opens the input editor as a document.
    /// </summary>
    public class InputItemNodeViewModel : ItemNodeViewModel<DorveviaInputInfo>
    {
        // CONSTRUCTORS ///////////////////////////////////////////

        public InputItemNodeViewModel(FolderInfo folder, DorveviaInputInfo item) : base(folder, item)
        {
        }
        public static InputItemNodeViewModel Create(FolderInfo folder, DorveviaInputInfo item)
        {
            return ViewModelSource.Create(() => new InputItemNodeViewModel(folder, item));
        }

        public virtual async void DoubleClick()
        {
            DorveviaDownstreamInfo downstream;
            try
            {
                var inputs = await GlobalContext.Client.GetConnectedObjectsAsync(Item, "Downstream");
                // SingleOrDefault gives null when no downstream is connected, and the editor is
                // then created with a null downstream. It throws when two or more are connected,
                // and the catch turns that into a trace and an early return.
                downstream = inputs.OfType<DorveviaDownstreamInfo>().SingleOrDefault();
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.TraceError(ex.ToString());
                return;
            }

            Messenger.Default.Send(new ShowDocumentRequest
            {
                Key = Id,
                ViewModelFactory = async () =>
                {
                    return await InputViewModel.Create(Folder, downstream, Item);
                }
            });
        }
    }
}
