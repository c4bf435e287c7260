/*
 * Shows the cameras of one folder as a list. Create builds a DevExpress proxy and sets its folder,
 * Initialize runs the first LoadData, and later RefreshRequired messages for CameraInfo in the
 * same folder reload it. If the first load fails, Initialize shows a message box and closes the
 * panel; if a later reload fails, the error only goes to GlobalContext.HandleException.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Core;
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.Windows.Properties;
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Imaging;

namespace Lanmerel.Keep.Windows
{
    public class CamerasListViewModel : ListViewModel<CameraListItemViewModel>
    {
        #region Constructor

        public CamerasListViewModel()
            : base()
        {
            
            // The handler reads Folder.Key, which Create sets right after construction. Both the
            // folder key and the CameraInfo type must match, so refreshes for other folders or
            // other object types are ignored.
            Messenger.Default.Register<RefreshRequired>(this, async (x) =>
            {
                if (x.FolderKey == Folder.Key && x.ForType == typeof(CameraInfo))
                {
                    await LoadData();
                }
            });
           
        }
        
        #endregion

        #region Factory

        public static Task<CamerasListViewModel> Create(FolderInfo folder)
        {            
            var result = ViewModelSource.Create(() => new CamerasListViewModel()
            {
                Caption = Resources.Cameras,
                CaptionImage = new BitmapImage(new Uri("pack://application:,,,/Lanmerel.Keep.Windows;component/Images/16/camera.png")),
            });
           
            result.Folder = folder;

            // The view model is ready at once, so the task returned is already completed.
            return Task.FromResult(result);
        }

        #endregion

        #region Initialize

        protected async override Task Initialize()
        {
            try
            {
                await LoadData();
            }
            catch (Exception e)
            {
                DXMessageBox.Show(GlobalContext.HandleException(e, nameof(CamerasListViewModel), "Initialize"), Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error);
                base.Close();
            }
        }

        #endregion

        public async Task LoadData()
        {
            try
            {
                var items = await GlobalContext.Client.GetCamerasAsync(Folder);

                // Clearing first makes each reload replace the list instead of appending
                // duplicates.
                ItemsCollection.Clear();

                ItemsCollection.AddRange(items.Select(x => new CameraListItemViewModel(x)));
            }
            catch (Exception e)
            {
                // Before initialization the error is rethrown so Initialize can report it and
                // close. Afterwards it is only logged, and a failed fetch leaves the previous
                // items in place.
                if (!IsInitialized)
                {
                    throw e;
                }
                else
                {
                    GlobalContext.HandleException(e, nameof(CamerasListViewModel), "LoadData");
                }
            }
        }

        public void RemovePluginSettings()
        {
            RemovePluginSettingsViewModel.ShowDialog();
        }
    }
}
