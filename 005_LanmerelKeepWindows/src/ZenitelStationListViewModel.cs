/*
 * Lists the Zenitel stations of a folder, which are stored as "ZenitelStation" generics. LoadData
 * runs at Initialize and on matching RefreshRequired messages. It fetches the generics and
 * deserializes each one's Values JSON into a ZenitelStationInfo. CreateListItem then copies Href
 * and Key from the generic onto it, and the list contents are replaced.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Core;
using Lanmerel.Keep.WebApi.Model;
using Keep.Zenitel.Model;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Lanmerel.Keep.Windows
{
    public class ZenitelStationListViewModel : ListViewModel<ZenitelStationListItemViewModel>
    {
        public ZenitelStationListViewModel()
        {
            Messenger.Default.Register(this, async (RefreshRequired x) =>
            {
                if (x.FolderKey == Folder.Key && x.ForType == typeof(GenericInfo))
                {
                    // Reloads when either the message's Object is the string "ZenitelStation" or
                    // its generic type name is "ZenitelStation".
                    if ((string)x.Object == "ZenitelStation" || x.GenericTypeName == "ZenitelStation")
                    {
                        await LoadData();
                    }
                }
            });
        }

        protected override async Task Initialize()
        {
            await LoadData();
        }

        public static Task<ZenitelStationListViewModel> Create(FolderInfo folder)
        {
            ZenitelStationListViewModel stationViewModel = ViewModelSource.Create(() => new ZenitelStationListViewModel
            {
                Caption = Properties.Resources.Stations,
                CaptionImage = DXImageHelper.GetImageSource("/Images/Business Objects/BOContact_16x16.png")
            });
            stationViewModel.Folder = folder;

            return Task.FromResult(stationViewModel);
        }

        public async Task LoadData()
        {
            try
            {
                var stations = await GlobalContext.Client.GetGenericsAsync(Folder, "ZenitelStation");

                // Cleared only after the fetch succeeds, so a failed fetch keeps the previous
                // rows.
                ItemsCollection.Clear();
                ItemsCollection.AddRange(stations
                    .Select(x => {
                        return new ZenitelStationListItemViewModel(CreateListItem(JsonConvert.DeserializeObject<ZenitelStationInfo>(x.Values), x));
                    }));
            }
            catch (Exception ex)
            {
                // Errors propagate during initialization; on later reloads they are handled and
                // the list is left as it was.
                if (!IsInitialized)
                {
                    throw ex;
                }
                GlobalContext.HandleException(ex, "ZenitelStationListViewModel", "LoadData");
            }
        }

        public ZenitelStationInfo CreateListItem(ZenitelStationInfo station, GenericInfo generic)
        {
            // The station from Values takes Href and Key from the wrapping generic so the row
            // points at the stored record; the same instance is modified and returned.
            station.Href = generic.Href;
            station.Key = generic.Key;
            return station;
        }
    }
}
