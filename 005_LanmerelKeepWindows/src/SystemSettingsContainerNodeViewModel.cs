/*
 * Tree node without children that opens the instance settings document for its folder when
 * double-clicked. Expanding does nothing.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.POCO;
using Lanmerel.Keep.WebApi.Model;
using System.Threading.Tasks;

namespace Lanmerel.Keep.Windows
{
    [POCOViewModel]
    public class SystemSettingsContainerNodeViewModel : ContainerNodeViewModel
    {
        /// <summary>
        /// Protected, so outside code creates it only through Create.
        /// </summary>
        protected SystemSettingsContainerNodeViewModel(FolderInfo folder) : base(folder)
        {
            CommonName = Properties.Resources.Instance_Settings;
        }

        public static SystemSettingsContainerNodeViewModel Create(FolderInfo folder)
        {
            return ViewModelSource.Create<SystemSettingsContainerNodeViewModel>(() => new SystemSettingsContainerNodeViewModel(folder));
        }

        public override Task ExpandingAsync()
        {
            return Task.CompletedTask;
        }

        public virtual void DoubleClick()
        {
            // The folder must be an InstanceInfo. The cast runs inside the factory, so any other
            // folder type throws InvalidCastException only when the document is being built.
            Messenger.Default.Send(new ShowDocumentRequest
            {
                Key = $"{nameof(InstanceSettingsViewModel)}{Folder.Key}",
                ViewModelFactory = async () => await InstanceSettingsViewModel.Create((InstanceInfo)Folder)
            });
        }
    }
}
