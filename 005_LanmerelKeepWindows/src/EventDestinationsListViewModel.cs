/*
 * Lists the custom event destinations of one folder. Create builds the view model through
 * ViewModelSource and sets its caption, icon and folder. Initialize then runs LoadData, which
 * fetches the folder's destinations and replaces the item collection. A RefreshRequired message
 * for the same folder and an event destination type reloads the list. The three Add methods ask
 * for a document that holds a Kinesis, SNS or SQS destination view model for this folder.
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

namespace Lanmerel.Keep.Windows;

/// <summary>
/// This view model represents a listview of event destinations.
/// </summary>
public class EventDestinationsListViewModel : ListViewModel<EventDestinationsListItemViewModel>
{
    public EventDestinationsListViewModel()
    {
        Messenger.Default.Register<RefreshRequired>(this, async x =>
        {
            // IsAssignableFrom accepts refreshes sent for CustomEventDestinationInfo or for any
            // type derived from it.
            if (x.FolderKey == Folder.Key && typeof(CustomEventDestinationInfo).IsAssignableFrom(x.ForType))
            {
                await LoadData();
            }
        });
    }

    public static Task<EventDestinationsListViewModel> Create(FolderInfo folder)
    {
        var viewModel = ViewModelSource.Create(() => new EventDestinationsListViewModel());
        viewModel.Caption = Properties.Resources.Event_Destinations;
        viewModel.CaptionImage = new BitmapImage(new Uri("pack://application:,,,/Lanmerel.Keep.Windows;component/Images/16/eventdestinations.png"));
        viewModel.Folder = folder;
        return Task.FromResult(viewModel);
    }

    #region Initializers

    protected override async Task Initialize()
    {
        try
        {
            await LoadData();
        }
        catch (Exception ex)
        {
            DXMessageBox.Show(GlobalContext.HandleException(ex, nameof(EventDestinationsListViewModel), nameof(Initialize)), Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
            Close();
        }
    }

    #endregion

    #region Methods

    public async Task LoadData()
    {
        try
        {
            var itemsList = await GlobalContext.Client.GetCustomEventDestinationsAsync(Folder);

            // The collection is cleared only after the fetch succeeds, so a failed reload keeps
            // the previous rows.
            ItemsCollection.Clear();
            ItemsCollection.AddRange(itemsList.Select(x => new EventDestinationsListItemViewModel(x)));
        }
        catch (Exception ex)
        {
            // Before initialization, the error is rethrown so Initialize shows a message box and
            // closes the panel. Later reloads only pass the error to the global handler.
            if (!IsInitialized)
            {
                throw;
            }

            GlobalContext.HandleException(ex, nameof(EventDestinationsListViewModel), nameof(LoadData));
        }
    }

    public void AddKinesis()
    {
        Messenger.Default.Send(new ShowDocumentRequest
        {
            Key = null,
            ViewModelFactory = async () => await AwsKinesisEventDestinationViewModel.Create(Folder, null)
        });
    }

    public void AddSns()
    {
        Messenger.Default.Send(new ShowDocumentRequest
        {
            Key = null,
            ViewModelFactory = async () => await AwsSnsEventDestinationViewModel.Create(Folder, null)
        });
    }

    public void AddSqs()
    {
        Messenger.Default.Send(new ShowDocumentRequest
        {
            Key = null,
            ViewModelFactory = async () => await AwsSqsEventDestinationViewModel.Create(Folder, null)
        });
    }
    #endregion
}
