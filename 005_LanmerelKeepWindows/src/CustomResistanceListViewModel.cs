/*
 * Lists the custom resistance tables of one folder as item view models, loaded through the
 * client's input scanner call and reloaded when a refresh message names the same folder and
 * InputScannerInfo. Create builds the proxy and sets Folder. Initialize then runs the first
 * LoadData, and if that fails it shows an error box and closes the panel. AddCustomResistance
 * asks, through the messenger, for a document that edits a new, empty table.
 */
namespace Lanmerel.Keep.Windows
{
    using System;
    using System.Linq;
    using System.Threading.Tasks;
    using DevExpress.Mvvm;
    using DevExpress.Mvvm.POCO;
    using DevExpress.Xpf.Core;
    using Lanmerel.Keep.WebApi.Model;
    using Keep.Windows.Properties;

    public class CustomResistanceListViewModel : ListViewModel<CustomResistanceListItemViewModel>
    {
        public CustomResistanceListViewModel()
        {
            // The handler reads Folder each time a message arrives, so Folder has to be set, as
            // Create does, before any refresh message is sent.
            Messenger.Default.Register<RefreshRequired>(this, async x =>
            {
                if (x.FolderKey == Folder.Key && x.ForType == typeof(InputScannerInfo))
                {
                    await LoadData();
                }
            });
        }

        public static Task<CustomResistanceListViewModel> Create(FolderInfo folder)
        {
            var viewModel = ViewModelSource.Create<CustomResistanceListViewModel>(() => new() { Caption = Resources.Custom_Resistance_Tables, CaptionImage = new System.Windows.Media.Imaging.BitmapImage(new Uri($"pack://application:,,,{Images.IconResourceUri16}resistor_16.png")) });

            viewModel.Folder = folder;

            return Task.FromResult(viewModel);
        }
        protected override async Task Initialize()
        {
            try
            {
                await LoadData();
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(GlobalContext.HandleException(ex, nameof(CustomResistanceListViewModel), nameof(Initialize)), Resources.Error, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                Close();
            }
        }

        public async Task LoadData()
        {
            try
            {
                var resistorTables = await GlobalContext.Client.GetInputScannersAsync(Folder);

                // The list is cleared only after the fetch returns, so a failed call leaves the
                // previous rows on screen.
                ItemsCollection.Clear();
                ItemsCollection.AddRange(resistorTables.Select(x => new CustomResistanceListItemViewModel(x)));
                await Task.CompletedTask;
            }
            catch (Exception ex)
            {
                // Before initialization the error goes back to Initialize, which reports it and
                // closes the panel; after that, a failed reload is only passed to HandleException.
                if (!IsInitialized)
                {
                    throw ex;
                }

                GlobalContext.HandleException(ex, nameof(CustomResistanceListViewModel), nameof(LoadData));
            }
        }

        public void AddCustomResistance()
        {
            Messenger.Default.Send(new ShowDocumentRequest
            {
                Key = string.Empty,
                ViewModelFactory = async () =>
                {
                    // The factory runs only when the receiver of the request invokes it, so Folder
                    // is read at that time rather than when the request is sent.
                    return await CustomResistorTableViewModel.Create(Folder, new InputScannerInfo());
                }
            });
        }
    }
}
