using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Lanmerel.Keep.WebApi.Model;
using MongoDB.Bson;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// Object counts (aggregations over KeepObjects), lists the editors share, and object-type helpers.
    /// </summary>
    public static partial class GlobalContext
    {
        /// <summary>
        /// A stage of an object-count aggregation.
        /// </summary>
        public enum Operations
        {
            Match,
            Count
        }

        public static BsonDocument Count { get; } = new BsonDocument("$count", "count");

        public static BsonDocument AllReaders { get; } = new BsonDocument("$or", new BsonArray { new BsonDocument("_t", "EngageReader"), new BsonDocument("_t", "DorveviaReader") });
        public static BsonDocument IsonasReaders { get; } = new BsonDocument("_t", "IsonasReader");
        public static BsonDocument SafrReaders { get; } = new BsonDocument("_t", "SafrReader");
        public static BsonDocument AllCameras { get; } = new BsonDocument("_t", "Camera");
        public static BsonDocument AllPanels { get; } = new BsonDocument("_t", "BoschPanel");
        public static BsonDocument AllStations { get; } = new BsonDocument { { "_t", "Generic" }, { "TypeName", "ZenitelStationInfo" } };
        public static BsonDocument AllSharedInstances { get; } = new BsonDocument("_t", "Instance");
        public static BsonDocument AllOtis { get; } = new BsonDocument { { "_t", "DorveviaController" }, { "DestinationDispatchSettings._t", "OtisDestinationDispatchSettings" } };
        public static BsonDocument AllTKruppDD { get; } = new BsonDocument { { "_t", "DorveviaController" }, { "DestinationDispatchSettings._t", "ThyssenKruppDestinationDispatchSettings" } };
        public static BsonDocument AllKoneDD { get; } = new BsonDocument { { "_t", "DorveviaController" }, { "DestinationDispatchSettings._t", "KoneDestinationDispatchSettings" } };
        public static BsonDocument AllMitsubishiDD { get; } = new BsonDocument { { "_t", "DorveviaController" }, { "DestinationDispatchSettings._t", "MitsubishiDestinationDispatchSettings" } };

        /// <summary>
        /// Runs the stages over the folder's objects (KeepObjects unless another collection is named) and returns the count the last stage
        /// gives (0 when nothing matches).
        /// </summary>
        public static async Task<int> AggregateObjectCount(FolderInfo folder, List<Tuple<Operations, BsonDocument>> operations, string collection = "KeepObjects")
        {
            var stages = operations.Select(x => x.Item1 == Operations.Match ? new BsonDocument("$match", x.Item2) : x.Item2).ToArray();
            var result = (await Client.AggregateAsync(folder, collection, stages)).FirstOrDefault();
            return result != null && result.Contains("count") ? result["count"].ToInt32() : 0;
        }

        /// <summary>
        /// Set while the hardware view's status filter is being changed, so status events do not
        /// refilter it meanwhile.
        /// </summary>
        public static bool StatusChangeOnFilter { get; set; }

        /// <summary>
        /// Whether the current instance uses the second holiday model (Holiday2OptIn).
        /// </summary>
        public static bool IsHolidayUpdated => (CurrentFolder as InstanceInfo ?? RootInstance)?.Holiday2OptIn == true;

        public static event PropertyChangedEventHandler StaticPropertyChanged;

        public static void RaisePropertyChanged(string propertyName)
        {
            StaticPropertyChanged?.Invoke(null, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// The folder's custom forms (generic objects of type CustomForm), for the report filters to pick from.
        /// </summary>
        public static async Task<ObservableCollection<CustomFormItemViewModel>> LoadCustomForms(FolderInfo folder)
        {
            return new ObservableCollection<CustomFormItemViewModel>((await Client.GetGenericsAsync(folder, "CustomForm")).Select(x => CustomFormItemViewModel.Create(x)));
        }

        public static async Task<IEnumerable<ScheduleInfo>> GetSchedulesAsync(FolderInfo folder)
        {
            return await Client.GetSchedulesAsync(folder);
        }

        public static async Task<IEnumerable<HolidayInfo>> GetHolidaysAsync(FolderInfo folder)
        {
            return await Client.GetHolidaysAsync(folder);
        }

        /// <summary>
        /// Generic types the object lists never show: time zones and badge stations.
        /// </summary>
        public static string[] ExcludedGenericTypes { get; } = { "TimeZone", "BadgeStation" };

        /// <summary>
        /// An object is read-only when it is not in one of the user's folders (it comes from a
        /// shared instance).
        /// </summary>
        public static bool IsReadOnly(BaseInfo item)
        {
            return item?.InFolderKey != null && Folders.All(x => x.Key != item.InFolderKey);
        }

        /// <summary>
        /// The type a refresh is sent for: controllers and downstreams of every kind are refreshed
        /// as ControllerInfo and DownstreamInfo (the lists listen for those); other objects as their own type.
        /// </summary>
        public static Type GetTypeForRefresh(Type type)
        {
            if (typeof(ControllerInfo).IsAssignableFrom(type))
                return typeof(ControllerInfo);
            if (typeof(DownstreamInfo).IsAssignableFrom(type))
                return typeof(DownstreamInfo);
            return type;
        }
    }
}
