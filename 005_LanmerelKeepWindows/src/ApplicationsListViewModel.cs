/*
 * Lists the applications in one folder and offers no command for adding them. Create sets the
 * caption, icon and Folder. Initialize loads the list once, and a RefreshRequired message for this
 * folder with ForType exactly AppInfo reloads it.
 */
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Grid.TreeList;
using DevExpress.Mvvm;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using DevExpress.Xpf.Core;
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.Windows.Properties;
using DevExpress.Mvvm.POCO;
using System.Windows.Media.Imaging;

namespace Lanmerel.Keep.Windows
{
    public class ApplicationsListViewModel : ListViewModel<ApplicationsListItemViewModel>
    {
        AppInfo App { get; set; }

        public static Task<ApplicationsListViewModel> Create(FolderInfo folder)
        {
            var viewModel = ViewModelSource.Create(() => new ApplicationsListViewModel
            {
                Caption = Resources.Applications,
                CaptionImage = new BitmapImage(new Uri("pack://application:,,,/Lanmerel.Keep.Windows;component/Images/16/applications.png"))
            });
            viewModel.Folder = folder;
            return Task.FromResult(viewModel);
        }

        public ApplicationsListViewModel()
        {
            Messenger.Default.Register<RefreshRequired>(this, async x =>
            {
                if (x.FolderKey == Folder.Key && x.ForType == typeof(AppInfo))
                    await LoadData();
            });
        }

        /// <summary>
        /// An exception from the first load is rethrown by LoadData, shown in an error box here,
        /// and then the panel closes.
        /// </summary>
        protected override async Task Initialize()
        {
            try { await LoadData(); }
            catch (Exception ex) 
            { 
                DXMessageBox.Show(GlobalContext.HandleException(ex, nameof(ApplicationsListViewModel), nameof(Initialize)), Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error);
                Close();
            }
        }

        /// <summary>
        /// Replaces every row with the result of GetAppsAsync for Folder, clearing only after the
        /// fetch returns, so a failed fetch leaves the existing rows.
        /// </summary>
        public async Task LoadData()
        {
            try
            {
                var data = await GlobalContext.Client.GetAppsAsync(Folder);

                ItemsCollection.Clear();
                ItemsCollection.AddRange(data.Select(x => new ApplicationsListItemViewModel(x)));
            }
            catch (Exception ex)
            {
                // IsInitialized decides whether the error propagates to Initialize or is only
                // handed to HandleException.
                if (!IsInitialized)
                    throw;

                GlobalContext.HandleException(ex, nameof(ApplicationsListViewModel), nameof(LoadData));
            }
        }
    }
}
