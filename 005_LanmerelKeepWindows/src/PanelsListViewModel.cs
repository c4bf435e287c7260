/*
 * Shows the panels found in one folder as a list and reloads it when a matching refresh message
 * arrives. Create builds the view model through ViewModelSource and assigns Folder afterwards, and
 * Initialize then runs LoadData to search the server and refill ItemsCollection. While
 * IsInitialized is false, a load error is rethrown so Initialize can show a message box and close
 * the view; after that, LoadData only passes errors to GlobalContext.HandleException. AddPanel
 * sends a ShowDocumentRequest that opens an editor for a new panel.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using Lanmerel.Keep.WebApi.Model;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Lanmerel.Keep.Windows
{
    public class PanelsListViewModel : ListViewModel<PanelsListItemViewModel>
    {
        public PanelsListViewModel()
        {
            // The handler reads Folder when a message arrives rather than at registration, so it
            // sees the folder that Create assigns after construction; messages for other folders
            // or other object types are ignored.
            Messenger.Default.Register<RefreshRequired>(this, async x =>
            {
                if (x.FolderKey == Folder.Key && x.ForType == typeof(BoschPanelInfo))
                {
                    await LoadData();
                }
            });
        }

        public static Task<PanelsListViewModel> Create(FolderInfo folder)
        {
            // Folder is set on the generated view model after creation, because the construction
            // expression only sets the caption and its image.
            var vm = ViewModelSource.Create(() => new PanelsListViewModel() { Caption = Properties.Resources.Panels, CaptionImage = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Lanmerel.Keep.Windows;component/Images/16/panel.png")) });
            vm.Folder = folder;
            return Task.FromResult(vm);
        }

        protected async override Task Initialize()
        {
            try
            {
                await LoadData();
            }
            catch (Exception ex)
            {
                DevExpress.Xpf.Core.DXMessageBox.Show(GlobalContext.HandleException(ex, nameof(PanelsListViewModel), nameof(Initialize)), Properties.Resources.Error, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error, System.Windows.MessageBoxResult.OK);
                Close();
            }
        }

        public async Task LoadData()
        {
            try
            {
                // OfType keeps only BoschPanelInfo results and drops any other object the search
                // returns.
                var items = (await GlobalContext.Client.SearchAsync(Folder, "type:BoschPanel")).OfType<BoschPanelInfo>();
                // Clearing before AddRange makes every load replace the list, so repeated
                // refreshes do not duplicate entries.
                ItemsCollection.Clear();
                ItemsCollection.AddRange(items.Select(x =>
                {
                    return new PanelsListItemViewModel(x);
                }));
            }
            catch (Exception ex)
            {
                //catch and throw here to prevent continued execution
                if (!IsInitialized)
                {
                    throw ex;
                }
                GlobalContext.HandleException(ex, nameof(PanelsListViewModel), nameof(LoadData));
            }
        }

        public void AddPanel(Type panelType)
        {
            // The factory is deferred, so the IntrusionPanelViewModel for the given folder and
            // panel type is only built when the receiver invokes ViewModelFactory.
            Messenger.Default.Send(new ShowDocumentRequest()
            {
                Key = null,
                ViewModelFactory = async () => await IntrusionPanelViewModel.Create(Folder, panelType)
            });
        }
    }
}
