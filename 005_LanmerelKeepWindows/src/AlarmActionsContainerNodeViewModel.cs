/*
 * Builds the fixed Alarm Actions branch of a folder tree. The constructor fills Nodes at once with
 * three child containers for the same folder, so there is nothing to load when the node expands. A
 * double click asks, through the default messenger, for the alarm actions list of that folder.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using Lanmerel.Keep.WebApi.Model;
using System.Threading.Tasks;

namespace Lanmerel.Keep.Windows
{
    public class AlarmActionsContainerNodeViewModel : ContainerNodeViewModel
    {
        /// <summary>
        /// The constructor is protected, so instances come from Create. The children appear in this
        /// order: web hooks, notifications, execute procedures.
        /// </summary>
        protected AlarmActionsContainerNodeViewModel(FolderInfo folder) : base(folder)
        {
            CommonName = Properties.Resources.Alarm_Actions;

            Nodes.Add(WebHooksContainerNodeViewModel.Create(folder));
            Nodes.Add(NotificationsContainerNodeViewModel.Create(folder));
            Nodes.Add(ExecuteProceduresContainerNodeViewModel.Create(folder));
        }

        public static AlarmActionsContainerNodeViewModel Create(FolderInfo folder)
        {
            return ViewModelSource.Create(() => new AlarmActionsContainerNodeViewModel(folder));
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
                Key = "AlarmActionsListViewModel" + Folder.Key,
                ViewModelFactory = async () => await AlarmActionsListViewModel.Create(Folder)
            });
        }

        #endregion
    }
}
