/*
 * Lists readers of five families (Engage, Dorvevia, Isonas, iStar and Safr) in one folder. Create
 * and Initialize work as in the projects list: the first load's failure closes the panel. A
 * RefreshRequired message triggers a reload when it concerns a reader or controller type in this
 * folder, or when it is an Isonas or Safr name change. LoadData streams the readers, loads the
 * gateways, and pairs each reader with the gateway whose Engage link points at it.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.WebApi.Wrapper;
using Lanmerel.Keep.Windows.Properties;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Imaging;

namespace Lanmerel.Keep.Windows
{
    public class ReadersListViewModel : ListViewModel<ReadersListItemViewModel>
    {
        public static Task<ReadersListViewModel> Create(FolderInfo folder)
        {
            var vm = ViewModelSource.Create(() => new ReadersListViewModel
            {
                Caption = Resources.Readers,
                CaptionImage = new BitmapImage(new Uri("pack://application:,,,/Lanmerel.Keep.Windows;component/Images/16/reader.png"))
            });
            vm.Folder = folder;

            return Task.FromResult(vm);
        }

        public ReadersListViewModel()
        {
            Messenger.Default.Register<RefreshRequired>(this, async x =>
            {
                // Because && binds tighter than ||, the two name-change actions trigger a reload
                // whatever the message's folder. For example, "SafrNameChange" from another folder
                // still reloads this list.
                if (x.FolderKey == Folder.Key && (x.ForType == typeof(DorveviaReaderInfo) || x.ForType == typeof(EngageReaderInfo) || x.ForType == typeof(ControllerInfo)
                      || x.ForType == typeof(IsonasDownstreamInfo) || x.ForType == typeof(IsonasReaderInfo) || x.ForType == typeof(iStarReaderInfo)
                      || x.ForType == typeof(iStarControllerInfo) || x.ForType == typeof(SafrReaderInfo)) || x.Action == "IsonasNameChange" || x.Action == "SafrNameChange")
                {
                    try
                    {
                        await LoadData();
                    }
                    catch (Exception ex)
                    {
                        GlobalContext.HandleException(ex, nameof(ReadersListViewModel), nameof(LoadData));
                    }
                }
            });
        }

        protected override async Task Initialize()
        {
            try
            {
                await LoadData();
            }
            catch (Exception ex)
            {
                DevExpress.Xpf.Core.DXMessageBox.Show(GlobalContext.HandleException(ex, nameof(ReadersListViewModel), nameof(Initialize)), Resources.Error,
                    MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);

                Close();
            }
        }

        public async Task LoadData()
        {
            try
            {
                // A separate Client is built from the shared client's base address and token for
                // the streaming search.
                var streamingClient = new Client(GlobalContext.Client.BaseAddress, GlobalContext.Client.TokenResponse, null, GlobalContext.USER_AGENT);
                // Without read permission, an empty array is used, so every reader gets a null
                // gateway.
                var gateways = GlobalContext.HasReadPermission("EngageIpGateway") ? await GlobalContext.Client.GetEngageIpGatewayAsync(Folder) : new EngageIpGatewayInfo[0];

                // The query matches the five reader families by their _t discriminator.
                // ToListAsync gathers the whole stream before the list is touched.
                var readers = await SearchStream.Create(streamingClient, Folder, query: "{ $or: [ { _t: 'EngageReader' }, { _t: 'DorveviaReader' } , { _t: 'IsonasReader' },{ _t: 'iStarReader' },{ _t: 'SafrReader' } ] }"
                ).ToListAsync();

                var items = readers.Select(r => r);
                // Clearing happens only after both requests succeed; a failure leaves the previous
                // rows.
                ItemsCollection.Clear();
                // Distinct uses the reader type's default equality comparer.
                foreach (var reader in items.Distinct())
                    ItemsCollection.Add(new ReadersListItemViewModel(reader, gateways.SingleOrDefault(y => y.ObjectLinks.Any(z => z.Relation == "EngageReader" && z.LinkedObjectKey == reader.Key))));
            }
            catch (Exception ex)
            {
                // As in the projects list, a failure before initialization is rethrown so
                // Initialize can close the panel.
                if (!IsInitialized) throw ex;
                GlobalContext.HandleException(ex, nameof(ReadersListViewModel), nameof(LoadData));
            }
        }
    }
}
