/*
 * Loads the alarm actions of one folder into a list and lets the user open editors for new actions
 * of six kinds. Create builds the view model through ViewModelSource and then sets Folder.
 * Initialize runs the first LoadData, and RefreshRequired messages for the same folder reload it
 * later. Each Add method sends a ShowDocumentRequest whose factory builds the matching editor for
 * Folder.
 */
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Grid.TreeList;
using DevExpress.Mvvm;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Core;
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.Windows.Properties;
using System.Windows.Media.Imaging;

namespace Lanmerel.Keep.Windows
{
    public class AlarmActionsListViewModel : ListViewModel<AlarmActionsListItemViewModel>
    {
        public static Task<AlarmActionsListViewModel> Create(FolderInfo folder)
        {
            var viewModel = ViewModelSource.Create(() => new AlarmActionsListViewModel
            {
                Caption = Resources.Alarm_Actions,
                CaptionImage = new BitmapImage(new Uri("pack://application:,,,/Lanmerel.Keep.Windows;component/Images/16/action.png"))
            });
            // The refresh handler and LoadData both read Folder, which is assigned here after
            // construction rather than in the object initializer.
            viewModel.Folder = folder;
            return Task.FromResult(viewModel);
        }

        public AlarmActionsListViewModel()
        {
            Messenger.Default.Register<RefreshRequired>(this, async x =>
            {
                // A message reloads only when its FolderKey matches this folder and its ForType is
                // AlarmActionInfo or assignable to it, or is one of three listed action types.
                if (x.FolderKey == Folder.Key && typeof(AlarmActionInfo).IsAssignableFrom(x.ForType))
                    await LoadData();

                else if (x.FolderKey == Folder.Key && (x.ForType == typeof(WebHookInfo) || x.ForType == typeof(NotificationActionInfo) || x.ForType == typeof(ExecuteProcedureActionInfo)))
                    await LoadData();
            });
        }

        /// <summary>
        /// LoadData rethrows until the view model is initialized, so a failed first load lands
        /// here. The handled message is shown in an error box and the panel closes.
        /// </summary>
        protected override async Task Initialize()
        {
            try { await LoadData(); }
            catch (Exception ex) 
            { 
                DXMessageBox.Show(GlobalContext.HandleException(ex, nameof(AlarmActionsListViewModel), nameof(Initialize)), Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error);
                Close();
            }
        }

        /// <summary>
        /// Fetches all actions for Folder and then replaces the rows. Clear runs only after the
        /// fetch has returned, so a failed request leaves the previous rows in place.
        /// </summary>
        public async Task LoadData()
        {
            try
            {
                var data = await GlobalContext.Client.GetAlarmActionsAsync(Folder);

                ItemsCollection.Clear();
                ItemsCollection.AddRange(data.Select(x => new AlarmActionsListItemViewModel(x)));
            }
            catch (Exception ex)
            {
                // Before initialization the exception goes up to Initialize. After that, a failed
                // refresh is only passed to HandleException, with no message box.
                if (!IsInitialized)
                    throw;

                GlobalContext.HandleException(ex, nameof(AlarmActionsListViewModel), nameof(LoadData));
            }
        }

        /// <summary>
        /// The request has a null key and passes Folder with a null item to
        /// WebHookViewModel.Create. The other Add methods follow the same pattern with their own
        /// editor types.
        /// </summary>
        public void AddWebHook()
        {
            Messenger.Default.Send(new ShowDocumentRequest
            {
                Key = null,
                ViewModelFactory = async () => { return await Lanmerel.Keep.Windows.WebHookViewModel.Create(Folder, null); }
            });
        }
        public void AddNotification()
        {
            Messenger.Default.Send(new ShowDocumentRequest
            {
                Key = null,
                ViewModelFactory = async () => { return await Lanmerel.Keep.Windows.NotificationViewModel.Create(Folder, null); }
            });
        }
        public void AddExecuteProcedure()
        {
            Messenger.Default.Send(new ShowDocumentRequest
            {
                Key = null,
                ViewModelFactory = async () => { return await Lanmerel.Keep.Windows.ExecuteProcedureViewModel.Create(Folder, null); }
            });
        }
        public void AddAwsKinesis()
        {
            Messenger.Default.Send(new ShowDocumentRequest
            {
                Key = null,
                ViewModelFactory = async () => { return await Lanmerel.Keep.Windows.AwsKinesisAlarmActionViewModel.Create(Folder, null); }
            });
        }
        public void AddAwsSqs()
        {
            Messenger.Default.Send(new ShowDocumentRequest
            {
                Key = null,
                ViewModelFactory = async () => { return await Lanmerel.Keep.Windows.AwsSqsAlarmActionViewModel.Create(Folder, null); }
            });
        }
        public void AddAwsSns()
        {
            Messenger.Default.Send(new ShowDocumentRequest
            {
                Key = null,
                ViewModelFactory = async () => { return await Lanmerel.Keep.Windows.AwsSnsAlarmActionViewModel.Create(Folder, null); }
            });
        }
    }
}
