/*
 * Provides an Alarm Priority Defaults entry under a folder with no children. Expanding does
 * nothing and completes at once, and a double click asks for the folder's alarm priority defaults
 * view.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using Lanmerel.Keep.WebApi.Model;
using System.Threading.Tasks;

namespace Lanmerel.Keep.Windows
{
    public class AlarmPriorityDefaultsContainerNodeViewModel : ContainerNodeViewModel
    {
        protected AlarmPriorityDefaultsContainerNodeViewModel(FolderInfo folder) : base(folder)
        {
            CommonName = Properties.Resources.Alarm_Priority_Defaults;
        }

        public static AlarmPriorityDefaultsContainerNodeViewModel Create(FolderInfo folder)
        {
            return ViewModelSource.Create(() => new AlarmPriorityDefaultsContainerNodeViewModel(folder));
        }

        #region ExpandingAsync

        public override Task ExpandingAsync()
        {
            return Task.CompletedTask;
        }

        #endregion

        #region Event Triggers

        public virtual void DoubleClick()
        {
            Messenger.Default.Send(new ShowDocumentRequest()
            {
                Key = "AlarmPriorityDefaultsViewModel" + Folder.Key,
                ViewModelFactory = async () => await AlarmPriorityDefaultsViewModel.Create(Folder)
            });
        }

        #endregion
    }
}
