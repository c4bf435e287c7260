/*
 * Tree node for a folder's sound effects that has no children. No placeholder is added and
 * ExpandingAsync completes at once. Double-clicking asks for a SoundEffectsViewModel document for
 * the folder.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.POCO;
using Lanmerel.Keep.WebApi.Model;
using System.Threading.Tasks;

namespace Lanmerel.Keep.Windows
{
    [POCOViewModel]
    public class SoundEffectsContainerNodeViewModel : ContainerNodeViewModel
    {
        /// <summary>
        /// Protected, so outside code gets instances only through Create.
        /// </summary>
        protected SoundEffectsContainerNodeViewModel(FolderInfo folder) : base(folder)
        {
            CommonName = Properties.Resources.Sound_Effects;
        }

        public static SoundEffectsContainerNodeViewModel Create(FolderInfo folder)
        {
            return ViewModelSource.Create<SoundEffectsContainerNodeViewModel>(() => new SoundEffectsContainerNodeViewModel(folder));
        }

        public override Task ExpandingAsync()
        {
            return Task.CompletedTask;
        }

        public virtual void DoubleClick()
        {
            // Keyed by the view model name plus the folder key, so each folder maps to one
            // sound-effects document key.
            Messenger.Default.Send(new ShowDocumentRequest
            {
                Key = $"{nameof(SoundEffectsViewModel)}{Folder.Key}",
                ViewModelFactory = async () => await SoundEffectsViewModel.Create(Folder)
            });
        }
    }
}
