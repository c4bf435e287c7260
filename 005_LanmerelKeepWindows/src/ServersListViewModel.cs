/*
 * Lists the generic objects of type "Server" in one folder. Create sets up the panel with its
 * Folder, Initialize loads the data, and matching RefreshRequired messages load it again. Each
 * GenericInfo becomes a ServerListItemViewModel. AddServer asks for a document window for a new
 * server of a chosen type.
 */
using System.Threading.Tasks;
using System;
using DevExpress.Mvvm.POCO;
using Lanmerel.Keep.WebApi.Model;
using System.Collections.Generic;
using DevExpress.Mvvm;
using System.Linq;

namespace Lanmerel.Keep.Windows
{
    public class ServersListViewModel : ListViewModel<ServerListItemViewModel>
    {
        public ServersListViewModel()
        {
            Messenger.Default.Register<RefreshRequired>(this, async (x) =>
            {
                // GenericInfo covers many kinds of object, so the refresh also requires
                // GenericTypeName "Server". A refresh for another generic type in the same folder
                // is ignored.
                if (x.FolderKey == Folder.Key && x.ForType == typeof(GenericInfo) && x.GenericTypeName == "Server")
                {
                    await LoadData();
                }
            });
        }
        public static Task<ServersListViewModel> Create(FolderInfo folder)
        {
            ServersListViewModel panel = ViewModelSource.Create(() => new ServersListViewModel
            {
                Caption = Properties.Resources.Servers,
                CaptionImage = DevExpress.Xpf.Core.DXImageHelper.GetImageSource("/Images/Data/ServerMode_16x16.png")
            });
            panel.Folder = folder;
            return Task.FromResult(panel);
        }

        protected override async Task Initialize()
        {
            try
            {
                await LoadData();
            }
            catch (Exception ex)
            {
                DevExpress.Xpf.Core.DXMessageBox.Show(GlobalContext.HandleException(ex, nameof(ServersListViewModel), nameof(Initialize)),
                        Properties.Resources.Error, System.Windows.MessageBoxButton.OK,
                        System.Windows.MessageBoxImage.Error);
                Close();
            }
        }

        public async Task LoadData()
        {
            try
            {
                // Generic objects are fetched by type name, and "Server" matches the name the
                // refresh filter checks.
                IEnumerable<GenericInfo> servers = await GlobalContext.Client.GetGenericsAsync(Folder, "Server");

                ItemsCollection.Clear();
                ItemsCollection.AddRange(servers.Select(x => new ServerListItemViewModel(x)));
            }
            catch (Exception ex)
            {
                // Before initialization the error goes back to Initialize, which shows it and
                // closes the panel. After initialization it is only handed to HandleException.
                if (!IsInitialized)
                {
                    throw ex;
                }
                GlobalContext.HandleException(ex, nameof(ServersListViewModel), nameof(LoadData));
            }
        }

        #region Add Commands
        /// <summary>
        /// The type string is passed to ServerViewModel.Create together with a null item, so the
        /// document opens for a new server of that type in this folder.
        /// </summary>
        public void AddServer(string type)
        {
            Messenger.Default.Send(new ShowDocumentRequest
            {
                Key = null,
                ViewModelFactory = async () => await ServerViewModel.Create(Folder, null, type)
            });
        }
        #endregion
    }
}
