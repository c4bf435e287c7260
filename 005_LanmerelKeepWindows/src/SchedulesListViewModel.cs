/*
 * Lists the schedules of one folder. Create sets up the panel and its Folder, Initialize loads the
 * schedules through LoadData, and RefreshRequired messages for this folder and for ScheduleInfo
 * load them again. Each ScheduleInfo becomes a SchedulesListItemViewModel. AddSchedule asks for a
 * document window that edits a new schedule.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using Lanmerel.Keep.WebApi.Model;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Lanmerel.Keep.Windows
{
    public class SchedulesListViewModel : ListViewModel<SchedulesListItemViewModel>
    {

        public SchedulesListViewModel()
        {
            // Folder is read when the message arrives, after Create has set it, and messages about
            // other folders or other types are ignored.
            Messenger.Default.Register<RefreshRequired>(this, async (x) =>
            {
                if (x.FolderKey == Folder.Key && x.ForType == typeof(ScheduleInfo))
                {
                    await LoadData();
                }
            });
        }
        public static Task<SchedulesListViewModel> Create(FolderInfo folder)
        {
            var panel = ViewModelSource.Create<SchedulesListViewModel>(() => new SchedulesListViewModel
            {
                Caption = Properties.Resources.Schedules,
                CaptionImage = DevExpress.Xpf.Core.DXImageHelper.GetImageSource("/Images/Scheduling/Calendar_16x16.png")
            });
            panel.Folder = folder;
            return Task.FromResult(panel);
        }

        protected override async Task Initialize()
        {
            try
            {
                await LoadData();
            }
            catch (Exception ex)
            {
                // A failed first load is reported to the user and the panel is closed.
                DevExpress.Xpf.Core.DXMessageBox.Show(GlobalContext.HandleException(ex, nameof(SchedulesListViewModel), nameof(Initialize)),
                        Properties.Resources.Error, System.Windows.MessageBoxButton.OK,
                        System.Windows.MessageBoxImage.Error);
                Close();
            }
        }

        public async Task LoadData()
        {
            try
            {
                var schedules = await GlobalContext.Client.GetSchedulesAsync(Folder);

                ItemsCollection.Clear();
                ItemsCollection.AddRange(schedules.Select(x => new SchedulesListItemViewModel(x)));
            }
            catch (Exception ex)
            {
                // Errors are rethrown only before initialization, so Initialize can close the
                // panel. A failed refresh later on is only passed to HandleException.
                if (!IsInitialized)
                {
                    throw ex;
                }
                GlobalContext.HandleException(ex, nameof(SchedulesListViewModel), nameof(LoadData));
            }
        }

        #region Add Commands
        public void AddSchedule()
        {
            // A null Key together with a null schedule passed to ScheduleViewModel.Create requests
            // a document for a new schedule in this folder. The factory runs only when the
            // receiver calls it.
            Messenger.Default.Send(new ShowDocumentRequest
            {
                Key = null,
                ViewModelFactory = async () => await ScheduleViewModel.Create(Folder, null)
            });
        }
        #endregion
    }
}
