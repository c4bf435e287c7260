/*
 * Represents one entry of an elevator status display wrapping a BaseInfo, with a floor, a reader
 * and two observable lists pairing floors with readers and readers with floors. ElevatorStatusItem
 * is the generic row of those lists: a primary item, a secondary one, status text, colour and
 * floor number. UpdateFloor copies another entry into this one and raises change notifications;
 * UpdateReader replaces one floor row, or removes rows by key.
 */
using DevExpress.Mvvm;
using Lanmerel.Keep.WebApi.Model;
using System.Collections.ObjectModel;
using System.Windows.Media;
using static Lanmerel.Keep.Windows.ElevatorStatusItemViewModel;
using System.Linq;
using DevExpress.Data.Extensions;

namespace Lanmerel.Keep.Windows
{
    public class ElevatorStatusItemViewModel : BaseViewModel<BaseInfo>
    {
        public virtual FloorInfo Floor { get; set; }
        public int FloorNumber { get; set; }
        public virtual DorveviaReaderInfo Reader { get; set; }
        /// <summary>
        /// Name reads CommonName and its setter discards values, so it changes only with
        /// CommonName; UpdateFloor raises it explicitly.
        /// </summary>
        public string Name { get => GetItemProperty(() => CommonName); set { } }
        public string Status { get; set; }
        public virtual ObservableCollection<ElevatorStatusItem<FloorInfo, DorveviaReaderInfo>> Floors { get; set; } = new ObservableCollection<ElevatorStatusItem<FloorInfo, DorveviaReaderInfo>>();
        public virtual ObservableCollection<ElevatorStatusItem<DorveviaReaderInfo, FloorInfo>> Readers { get; set; } = new ObservableCollection<ElevatorStatusItem<DorveviaReaderInfo, FloorInfo>>();

        public ElevatorStatusItemViewModel(BaseInfo item = null)
            : base(item)
        {

        }

        public class ElevatorStatusItem<T, T2> : BindableBase
        {
            /// <summary>
            /// Item is the only row property that raises PropertyChanged when set; UpdateAll is how
            /// bindings to the other plain properties are refreshed.
            /// </summary>
            public virtual T Item { get => GetProperty(() => Item); set => SetProperty(() => Item, value); }
            public virtual T2 Secondary { get; set; }
            public virtual string Status { get; set; }
            public virtual Brush StatusColor { get; set; }
            public int FloorNumber { get; set; }

            public void UpdateAll()
            {
                RaisePropertiesChanged();
            }
        }

        public void UpdateFloor(ElevatorStatusItemViewModel floorUpdate)
        {
            CommonName = floorUpdate.CommonName;
            // The other entry's collection instances are assigned, not copied, so both entries
            // share the same lists; FloorNumber and Status are not copied.
            Readers = floorUpdate.Readers;
            Floors = floorUpdate.Floors;
            Floor = floorUpdate.Floor;
            Reader = floorUpdate.Reader;

            RaisePropertyChanged(() => CommonName);
            RaisePropertyChanged(() => Name);
            RaisePropertyChanged(() => Readers);
            RaisePropertyChanged(() => Floors);
            RaisePropertyChanged(() => Floor);
            RaisePropertyChanged(() => Reader);
        }

        public void UpdateReader(ElevatorStatusItem<FloorInfo, DorveviaReaderInfo> floorUpdate, string key = null)
        {
            if (key == null)
            {
                // Matching is by Item.Key; if no row matches, FindIndex returns -1 and the indexer
                // assignment throws ArgumentOutOfRangeException.
                var index = Floors.FindIndex(x => x.Item.Key == floorUpdate.Item.Key);
                Floors[index] = floorUpdate;

                // The new row notifies its own bindings, since its plain properties do not.
                floorUpdate.UpdateAll();
            }
            else
            {
                // With a key, floorUpdate is unused and every row with that key is removed: keys
                // A, B, A with key A leave only B; a new collection replaces Floors.
                Floors = new ObservableCollection<ElevatorStatusItem<FloorInfo, DorveviaReaderInfo>>(Floors.Where(x => x.Item.Key != key));
            }
            RaisePropertyChanged(() => Floors);
        }
    }
}
