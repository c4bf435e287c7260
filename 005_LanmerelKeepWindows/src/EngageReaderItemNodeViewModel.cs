/*
 * Leaf tree node for one reader connected to a gateway: ExpandingAsync has nothing to load and
 * completes at once. A double-click asks for a document keyed by this node's Id and built by
 * EngageReaderViewModel.Create for the folder and reader.
 */
using DevExpress.Mvvm.POCO;
using DevExpress.Mvvm;
using Lanmerel.Keep.WebApi.Model;
using System.Threading.Tasks;

namespace Lanmerel.Keep.Windows
{
    public class EngageReaderItemNodeViewModel : ItemNodeViewModel<EngageReaderInfo>
    {
        public EngageReaderItemNodeViewModel(FolderInfo folder, EngageReaderInfo item) : base(folder, item)
        {
        }

        public static EngageReaderItemNodeViewModel Create(FolderInfo folder, EngageReaderInfo item)
            => ViewModelSource.Create(() => new EngageReaderItemNodeViewModel(folder, item));

        public Task ExpandingAsync()
        {
            return Task.CompletedTask;
        }

        public virtual void DoubleClick()
        {
            Messenger.Default.Send(new ShowDocumentRequest()
            {
                Key = Id,
                ViewModelFactory = async () => await EngageReaderViewModel.Create(Folder, Item)
            });
        }
    }
}
