/*
 * Lists the gateways in one folder. Create builds the proxy and sets Folder, and Initialize runs
 * the first load. Later loads come from RefreshRequired messages for gateway data in the same
 * folder. Each load replaces the rows with fresh item view models. AddGateway sends a
 * ShowDocumentRequest through the messenger rather than changing the list itself.
 */
using Lanmerel.Keep.WebApi.Model;
using System.Collections.Generic;
using System;
using System.Linq;
using System.Threading.Tasks;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.Native;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Core;
using Lanmerel.Keep.Windows.Properties;
using System.Windows;

namespace Lanmerel.Keep.Windows
{
    public class GatewaysListViewModel : ListViewModel<GatewaysListItemViewModel>
    {
        public GatewaysListViewModel()
        {
            Messenger.Default.Register<RefreshRequired>(this, async x =>
            {
                if (x.FolderKey == Folder.Key && x.ForType == typeof(EngageIpGatewayInfo))
                    await LoadData();
            });
        }

        public static Task<GatewaysListViewModel> Create(FolderInfo folder)
        {
            // ViewModelSource yields the DevExpress POCO proxy. Folder is assigned after the proxy
            // is built, and the constructor's message handler reads it.
            var viewModel = ViewModelSource.Create(() => new GatewaysListViewModel { Caption = Resources.Gateways,
                CaptionImage = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Lanmerel.Keep.Windows;component/Images/16/router.png")) });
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
                DXMessageBox.Show(
                    GlobalContext.HandleException(ex, nameof(GatewaysListViewModel), nameof(Initialize)),
                        Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);

                // Before initialization LoadData rethrows, so a failed first load lands here, is
                // shown to the user, and closes the view.
                Close();
            }
        }

        public async Task LoadData()
        {
            try
            {
                var engageIpGateways = await GlobalContext.Client.GetEngageIpGatewayAsync(Folder);

                // Clearing follows the awaited fetch, so a failed request leaves the previous rows
                // in place.
                ItemsCollection.Clear();
                ItemsCollection.AddRange(
                    engageIpGateways.Select(x =>
                    {
                        return new GatewaysListItemViewModel(x);
                    }
                ));
            }
            catch (Exception ex)
            {
                // After initialization a failed reload is only handled, not rethrown, which keeps
                // the view open.
                if (!IsInitialized)
                    throw ex;

                GlobalContext.HandleException(ex, nameof(GatewaysListViewModel), "LoadData");
            }
        }

        public void AddGateway()
        {
            // The factory runs only when invoked, building a GatewayViewModel for the current
            // folder. A null Key is sent with the request.
            Messenger.Default.Send(new ShowDocumentRequest
            {
                Key = null,
                ViewModelFactory = async () => await GatewayViewModel.Create(Folder, null)
            });
        }
    }
}
