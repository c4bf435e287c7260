/*
 * Lists the Zenitel exchanges in a folder, which are stored as generics of type "ZenitelNodeInfo".
 * Create sets the caption, icon and folder. Initialize and each matching RefreshRequired message
 * call LoadData, which fetches the generics and replaces the list contents. AddZenitelExchange
 * opens the creation dialog with an empty node.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Core;
using Lanmerel.Keep.WebApi.Model;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Lanmerel.Keep.Windows
{
    public class ZenitelExchangeListViewModel : ListViewModel<ZenitelExchangeListItemViewModel>
    {
        public ZenitelExchangeListViewModel()
        {
            Messenger.Default.Register<RefreshRequired>(this, async (RefreshRequired x) =>
            {
                // Reloads only for messages about this folder, GenericInfo and the
                // "ZenitelNodeInfo" type; Folder must already be set when a message arrives, since
                // its Key is read.
                if (x.FolderKey == Folder.Key
                    && x.ForType == typeof(GenericInfo)
                    && x.GenericTypeName == "ZenitelNodeInfo")
                {
                    await LoadData();
                }
            });
        }

        protected override async Task Initialize()
        {
            await LoadData();
        }

        public static Task<ZenitelExchangeListViewModel> Create(FolderInfo folder)
        {
            ZenitelExchangeListViewModel frontListViewModel = ViewModelSource.Create(() => new ZenitelExchangeListViewModel
            {
                Caption = Properties.Resources.Exchanges,
                CaptionImage = DXImageHelper.GetImageSource("/Images/Communication/Radio_16x16.png")
            });
            frontListViewModel.Folder = folder;

            return Task.FromResult(frontListViewModel);
        }

        public async Task AddZenitelExchange()
        {
            // Completes when the dialog finishes; the new node starts from a default
            // ZenitelNodeInfo.
            await CreateZenitelExchangeViewModel.ShowDialog(Folder, new global::Keep.Zenitel.Model.ZenitelNodeInfo());
        }

        public async Task LoadData()
        {
            try
            {
                var exchanges = await GlobalContext.Client.GetGenericsAsync(Folder, "ZenitelNodeInfo");

                // The list is cleared only after the fetch succeeds, so a failed fetch leaves the
                // previous rows displayed.
                ItemsCollection.Clear();
                ItemsCollection.AddRange(exchanges.Select(x => { return new ZenitelExchangeListItemViewModel(x); }));
            }
            catch (Exception ex)
            {
                // During initialization the error goes to the caller; on later reloads, such as
                // one triggered by a message, it is handled and the current rows stay.
                if (!IsInitialized)
                {
                    throw ex;
                }
                GlobalContext.HandleException(ex, "ZenitelExchangeListViewModel", "LoadData");
            }
        }
    }
}
