/*
 * On double-click, looks up the output's objects connected as "Downstream" and takes the single
 * downstream. It then requests the output editor document on the default messenger, keyed by this
 * node's Id. Unlike the input leaf, this class returns silently when the lookup fails and records
 * no trace.
 */
using Lanmerel.Keep.WebApi.Model;
using DevExpress.Mvvm.POCO;
using System;
using System.Linq;
using DevExpress.Mvvm;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// Tree leaf for a Dorvevia output; double-clicking opens the output editor as a document.
    /// </summary>
    public class OutputItemNodeViewModel : ItemNodeViewModel<DorveviaOutputInfo>
    {
        // CONSTRUCTORS ///////////////////////////////////////////

        public OutputItemNodeViewModel(FolderInfo folder, DorveviaOutputInfo item) : base(folder, item)
        {
        }
        public static OutputItemNodeViewModel Create(FolderInfo folder, DorveviaOutputInfo item)
        {
            return ViewModelSource.Create(() => new OutputItemNodeViewModel(folder, item));
        }
        public virtual async void DoubleClick()
        {
            DorveviaDownstreamInfo downstream;
            try
            {
                var outputs = await GlobalContext.Client.GetConnectedObjectsAsync(Item, "Downstream");
                // If nothing is connected, the result is null and is passed on to the editor. If
                // more than one is connected, SingleOrDefault throws, the catch returns and no
                // document opens.
                downstream = outputs.OfType<DorveviaDownstreamInfo>().SingleOrDefault();
            }
            catch (Exception)
            {
                return;
            }

            Messenger.Default.Send(new ShowDocumentRequest
            {
                Key = Id,
                ViewModelFactory = async () =>
                {
                    return await OutputViewModel.Create(Folder, downstream, Item);
                }
            });
        }
    }
}
