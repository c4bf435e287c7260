using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Core;
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.Windows.Properties;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// Provides a view model for local area list
    /// </summary>
    public class LocalAreaListViewModel : ListViewModel<LocalAreaListItemViewModel>
    {
        /// <summary>
        /// Sets up messenger to refresh when data is changed
        /// </summary>
        public LocalAreaListViewModel() : base()
        {
            // Any RefreshRequired message reloads the grid when it is for this folder and for
            // local areas; other folders and types are ignored.
            Messenger.Default.Register<RefreshRequired>(this, async x =>
            {
                //refreshes the list when any local area is modified
                try
                {
                    if (x.FolderKey == Folder.Key && x.ForType == typeof(LocalAreaInfo)) await LoadData();
                }
                catch (Exception ex)
                {
                    GlobalContext.HandleException(ex, nameof(LocalAreaListViewModel), nameof(LoadData));
                }
            });
        }

        /// <summary>
        /// Creates the list of local areas
        /// </summary>
        /// <param name="folder"></param>
        /// <returns></returns>
        public static Task<LocalAreaListViewModel> Create(FolderInfo folder)
        {
            // ViewModelSource builds the POCO proxy so the virtual properties raise change
            // notifications.
            var vm = ViewModelSource.Create(() => new LocalAreaListViewModel
            {
                Caption = Resources.Local_Areas,
                CaptionImage = DXImageHelper.GetImageSource("/Images/Scheduling/SnapToCells_16x16.png")
            });

            // Folder is set after creation; the refresh handler and LoadData both read it.
            vm.Folder = folder;

            return Task.FromResult(vm);
        }

        /// <summary>
        /// Displays the local area list
        /// </summary>
        protected override async Task Initialize()
        {
            // A failure on first load shows an error and closes the panel instead of leaving an
            // empty grid open.
            try
            {
                await LoadData();
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(GlobalContext.HandleException(ex, nameof(LocalAreaListViewModel), nameof(Initialize)), Resources.Error, MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK);
                Close();
            }
        }

        /// <summary>
        /// Loads the local areas of the folder
        /// </summary>
        public async Task LoadData()
        {
            try
            {
                var items = await GlobalContext.Client.SearchAsync(Folder, "type:LocalArea");
                // The list is cleared only after the search returns, so a failed search leaves the
                // previous rows in place.
                ItemsCollection.Clear();
                ItemsCollection.AddRange(
                    items.OfType<LocalAreaInfo>()
                        .Select(x => new LocalAreaListItemViewModel(x)));
            }
            catch (Exception ex)
            {
                // Before initialization the error is rethrown so Initialize can show it and close;
                // afterwards it is only handled and the old rows stay.
                if (!IsInitialized) throw ex;

                GlobalContext.HandleException(ex, nameof(LocalAreaListViewModel), nameof(LoadData));
            }
        }
    }
}
