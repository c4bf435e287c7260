using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using Lanmerel.Keep.WebApi.Model;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// Represents camera item node view model.
    /// </summary>
    public class CamerasItemNodeViewModel : ItemNodeViewModel<CameraInfo>
    {
        /// <summary>
        /// Gets whether this node is enabled.
        /// </summary>
        public bool IsEnabled { get => GlobalContext.GetLicenseCameraCount(this.Folder) > 0; }

        /// <summary>
        /// Class constructor.
        /// </summary>
        /// <param name="folder">Folder.</param>
        /// <param name="item">Item.</param>
        public CamerasItemNodeViewModel(FolderInfo folder, CameraInfo item) : base(folder, item)
        {
        }

        /// <summary>
        /// Creates new instance.
        /// </summary>
        /// <param name="folder">Folder.</param>
        /// <param name="item">Item.</param>
        /// <returns>New instance.</returns>
        public static CamerasItemNodeViewModel Create(FolderInfo folder, CameraInfo item)
        {
            // Created through ViewModelSource so the virtual DoubleClick is exposed as a command.
            return ViewModelSource.Create(() => new CamerasItemNodeViewModel(folder, item));
        }

        /// <summary>
        /// Handles double click.
        /// </summary>
        public virtual void DoubleClick()
        {
            // The camera Id is the document key, so each camera maps to its own editor document.
            Messenger.Default.Send(new ShowDocumentRequest()
            {
                Key = this.Id,
                ViewModelFactory = async () =>
                {
                    // Enabling depends on the folder's licensed camera count. A count of zero
                    // disables the node but does not block this call itself.
                    return await CameraViewModel.Create(this.Folder, this.Item);
                }
            });
        }
    }
}
