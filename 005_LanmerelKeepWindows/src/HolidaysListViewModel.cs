/*
 * Loads the holidays of a folder into the list and opens editors and tools by sending
 * ShowDocumentRequest messages. It also reacts to RefreshRequired messages. Create builds the
 * instance through ViewModelSource and assigns Folder afterwards; Initialize then loads the data
 * and closes the view if that fails. On an upgrade, UpdateHolidayVersion opts the instance in and
 * broadcasts an InstanceInfo refresh for the folder. The constructor's handler sends that refresh
 * to UpdateInstance, which opens NewHolidayViewModel and closes this list.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Core;
using Lanmerel.Keep.WebApi.Model;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Lanmerel.Keep.Windows
{
    public class HolidaysListViewModel : ListViewModel<HolidaysListItemViewModel>
    {
        public HolidaysListViewModel()
        {
            // The three checks are independent, so one message can trigger more than one branch.
            // Any exception is passed to HandleException and is not rethrown.
            Messenger.Default.Register(this, async (RefreshRequired x) =>
            {
                try
                {
                if (x.FolderKey == Folder.Key && x.ForType == typeof(HolidayInfo))
                {
                    await LoadData();
                }
                if (x.FolderKey == Folder.Key && x.ForType == typeof(InstanceInfo))
                {
                    await UpdateInstance(Folder.Key);
                }
                // FolderInstanceInfo is set only when the folder is not itself an instance. When
                // that owning instance has opted in, this list closes.
                if (x.FolderKey == FolderInstanceInfo?.Key && x.ForType == typeof(InstanceInfo))
                {
                    InstanceInfo instance = await GlobalContext.GetInstanceForFolder(Folder);
                    if (instance.Holiday2OptIn == true)
                    {
                        Close();
                    }
                }
                }
                catch (Exception ex)
                {
                    GlobalContext.HandleException(ex, nameof(HolidaysListViewModel), nameof(RefreshRequired));
                }
            });
        }

        public static Task<HolidaysListViewModel> Create(FolderInfo folder)
        {
            var viewModel = ViewModelSource.Create(() => new HolidaysListViewModel
            {
                Caption = "Holidays",
                CaptionImage = DXImageHelper.GetImageSource("/Images/Toolbox Items/PictureBox_16x16.png"),
            });
            // Folder is assigned after construction, and the message handler reads Folder.Key.
            viewModel.Folder = folder;
            // No asynchronous work is done; the task is already completed when it is returned.
            return Task.FromResult(viewModel);
        }

        public InstanceInfo FolderInstanceInfo { get; set; }

        protected override async Task Initialize()
        {
            try
            {
                await LoadData();
            }
            catch (Exception ex)
            {
                // The user sees the error message, and then the document closes instead of showing
                // an empty list.
                DXMessageBox.Show(GlobalContext.HandleException(ex, nameof(HolidaysListViewModel), nameof(Initialize)), Properties.Resources.Error, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error, System.Windows.MessageBoxResult.OK);
                Close();
            }
        }

        public async Task LoadData()
        {
            try
            {
                var holidays = await GlobalContext.Client.GetHolidaysAsync(Folder);
                // The list is cleared only after the fetch succeeds, so a failed fetch keeps the
                // items already shown.
                ItemsCollection.Clear();
                ItemsCollection.AddRange(holidays.Select(x => new HolidaysListItemViewModel(x)));
                // An instance folder gets null here; any other folder gets the instance it belongs
                // to.
                FolderInstanceInfo = Folder is InstanceInfo ? null : await GlobalContext.GetInstanceForFolder(Folder);
            }
            catch (Exception ex)
            {
                // Before initialization the exception is rethrown so that Initialize can show it
                // and close the view. After initialization it is only handled.
                if (!IsInitialized) { throw ex; }
                GlobalContext.HandleException(ex, nameof(HolidaysListViewModel), nameof(LoadData));
            }
        }

        public void AddHoliday()
        {
            Messenger.Default.Send(new ShowDocumentRequest()
            {
                Key = null,
                ViewModelFactory = async () => await HolidayViewModel.Create(Folder, null),
            });
        }

        public void HolidayGenerator()
        {
            Messenger.Default.Send(new ShowDocumentRequest()
            {
                Key = $"{nameof(HolidayGeneratorViewModel)}{Folder.Key}",
                ViewModelFactory = async () => await HolidayGeneratorViewModel.Create(Folder),
            });
        }

        public void HolidayTemplateBuilder()
        {
            Messenger.Default.Send(new ShowDocumentRequest()
            {
                Key = $"{nameof(HolidayTemplateBuilderViewModel)}{Folder.Key}",
                ViewModelFactory = async () => await HolidayTemplateBuilderViewModel.Create(Folder),
            });
        }

        public async Task UpdateHolidayVersion()
        {
            try
            {
                if (DXMessageBox.Show(Properties.Resources.Update_Holidays_Warning, Properties.Resources.Warning, System.Windows.MessageBoxButton.OKCancel, System.Windows.MessageBoxImage.Warning) == System.Windows.MessageBoxResult.OK)
                {
                    // The opt-in runs only when the folder is an InstanceInfo; for any other
                    // folder, confirming does nothing.
                    InstanceInfo instance = Folder as InstanceInfo;
                    if (instance != null)
                    {
                        await GlobalContext.Client.Holiday2OptInAsync(instance);
                        // FolderKey and ForType match the constructor handler's second branch,
                        // which then calls UpdateInstance.
                        Messenger.Default.Send(new RefreshRequired
                        {
                            FolderKey = Folder.Key,
                            ForType = typeof(InstanceInfo),
                            ItemKey = Folder.Key
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                GlobalContext.DisplayError("UpdateHolidayVersion", "HolidaysListViewModel", ex);
            }
        }

        public async Task UpdateInstance(string key)
        {
            // If no item comes back, FirstOrDefault gives null, the type test fails, and nothing
            // happens.
            BaseInfo instanceData = (await GlobalContext.Client.GetByIdsAsync(new[] { key })).FirstOrDefault();
            if (instanceData is InstanceInfo instance)
            {
                // The global current folder is replaced with the refreshed data only when it is
                // the same folder.
                if (GlobalContext.CurrentFolder.Key == instanceData.Key)
                {
                    GlobalContext.CurrentFolder = (FolderInfo)instanceData;
                }
                Messenger.Default.Send(new ShowDocumentRequest()
                {
                    Key = null,
                    ViewModelFactory = async () => await NewHolidayViewModel.Create(instance),
                });

                // This list closes after the request for its replacement has been sent.
                Close();
            }
        }
    }
}
