using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using Lanmerel.Keep.WebApi.Model;
using System.Linq;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// Represents reader item node view model.
    /// </summary>
    public class ReaderItemNodeViewModel : ItemNodeViewModel<DorveviaReaderInfo>
    {
        /// <summary>
        /// Class constructor.
        /// </summary>
        /// <param name="folder">Folder.</param>
        /// <param name="item">Item.</param>
        public ReaderItemNodeViewModel(FolderInfo folder, DorveviaReaderInfo item) : base(folder, item)
        {
        }

        /// <summary>
        /// Creates new instance.
        /// </summary>
        /// <param name="folder">Folder.</param>
        /// <param name="item">Item.</param>
        /// <returns>New instance.</returns>
        public static ReaderItemNodeViewModel Create(FolderInfo folder, DorveviaReaderInfo item)
        {
            return ViewModelSource.Create(() => new ReaderItemNodeViewModel(folder, item));
        }

        /// <summary>
        /// Handles double click.
        /// </summary>
        public virtual async void DoubleClick()
        {
            // Loads the reader's downstream first, so the editor opens with its parent.
            // SingleOrDefault gives null when none is connected and throws when there is more than
            // one; then no document is opened.
            DorveviaDownstreamInfo downstream;
            try
            {
                var connectedObjects = await GlobalContext.Client.GetConnectedObjectsAsync(this.Item, "Downstream");
                downstream = connectedObjects.OfType<DorveviaDownstreamInfo>().SingleOrDefault();
            }
            catch (System.Exception)
            {
                return;
            }

            // The document is keyed by the reader Id, so opening the same reader again targets the
            // same document key.
            Messenger.Default.Send(new ShowDocumentRequest()
            {
                Key = this.Id,
                ViewModelFactory = async () =>
                {
                    return await ReaderViewModel.Create(this.Folder, downstream, this.Item, null, null, ReaderViewModel.Tab.Default);
                }
            });
        }
    }
}
