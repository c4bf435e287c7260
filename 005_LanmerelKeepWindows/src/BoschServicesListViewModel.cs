/*
 * Lists the services of one folder, fetched through the shared client and rebuilt whenever a
 * RefreshRequired message names this folder and BoschServiceInfo. Create sets the caption, a
 * packed image and Folder. Initialize performs the first load and, if it fails, shows a message
 * box and closes the panel.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Core;
using Lanmerel.Keep.WebApi.Model;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Imaging;

namespace Lanmerel.Keep.Windows
{
    public class BoschServicesListViewModel : ListViewModel<BoschServicesListItemViewModel>
    {
        public BoschServicesListViewModel()
        {
            Messenger.Default.Register<RefreshRequired>(this, async x =>
            {
                if (x.FolderKey == Folder.Key && x.ForType == typeof(BoschServiceInfo))
                    await LoadData();
            });
        }

        public static Task<BoschServicesListViewModel> Create(FolderInfo folder)
        {
            // ViewModelSource.Create returns a DevExpress POCO proxy of the model, and Folder is
            // assigned on that instance after construction.
            var boschServicesListVM = ViewModelSource.Create(() =>
                new BoschServicesListViewModel()
                {
                    Caption = "Bosch Services",
                    CaptionImage = new BitmapImage(new Uri(@"pack://application:,,,/Lanmerel.Keep.Windows;component/Images/16/bosch_service.png")),
                });

            boschServicesListVM.Folder = folder;
            return Task.FromResult(boschServicesListVM); 
        }

        protected override async Task Initialize()
        {
            try
            {
                await LoadData();
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(GlobalContext.HandleException(ex, nameof(BoschServicesListViewModel), nameof(Initialize)), Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error);
                Close();
            }
        }

        public async Task LoadData()
        {
            try
            {
                var boschServices = await GlobalContext.Client.GetBoschServicesAsync(Folder);
                // The old rows are dropped only once the new list has arrived.
                ItemsCollection.Clear();
                ItemsCollection.AddRange(boschServices.Select(x => new BoschServicesListItemViewModel(x)));
            }
            catch (Exception ex)
            {
                // IsInitialized decides where an error goes: during the first load it goes out to
                // Initialize, and on later reloads it goes to HandleException, whose result is
                // discarded.
                if (!IsInitialized)
                    throw ex;
                GlobalContext.HandleException(ex, nameof(BoschServicesListViewModel), nameof(LoadData));
            }
        }

        public async Task AddBoschService()
        {
            // Unlike the other lists, adding here opens a dialog and waits for it, passing null as
            // the service.
            await BoschServiceViewModel.ShowDialog(Folder, null);
        }
    }
}
