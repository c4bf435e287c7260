/*
 * Tracks which of 128 elevator floors are selected, pairing each floor number with a display name,
 * and keeps a selected count and a comma-joined list of selected names in step with the selection.
 * The constructor and UpdateMapping rebuild the floor map from a name mapping and a selection,
 * while UpdateSelected only recomputes the count and names after entries are toggled. It also
 * reports an error on ScheduleKey while a submission is under way with no schedule chosen.
 */
namespace Lanmerel.Keep.Windows
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.ComponentModel.DataAnnotations;
    using System.Linq;
    using System.Text;
    using DevExpress.Mvvm;
    using DevExpress.Mvvm.Native;
    using DevExpress.Mvvm.POCO;
    using Lanmerel.Keep.WebApi.Model;
    using Properties;

    public class ElevatorFloorEntryViewModel : BaseViewModel<WebApi.Model.ScheduleInfo>, INotifyDataErrorInfo
    {
        private bool isSubmitting;

        public virtual string ScheduleKey { get; set; }

        public virtual string FloorsForBinding { get; set; }

        public virtual int FloorCount { get; set; }

        public virtual string FloorDetails { get; set; }

        public virtual List<int> Floors { get; set; } = new List<int>();

        /// <summary>
        /// The constructor replaces this default list, so it only holds until construction
        /// finishes.
        /// </summary>
        public virtual ObservableCollection<FloorMapInfo> FloorMap { get; set; } = new ObservableCollection<FloorMapInfo>(Enumerable.Range(1, 128).Select(x => new FloorMapInfo { Floor = x }));

        /// <summary>
        /// Class constructor
        /// </summary>
        /// <param name="floorMapping">Dictionary that contains mapping of floors to floor</param>
        /// <param name="floors">List of floors</param>
        protected ElevatorFloorEntryViewModel(Dictionary<int, string> floorMapping, List<int> floors)
        {
            Floors = floors;
            // A floor missing from the mapping shows its number as its name. For example, a
            // mapping of {1: "Lobby"} with floors [1, 3] gives "Lobby" selected, "2" unselected
            // and "3" selected. A floor in the list outside 1 to 128 gets no entry.
            FloorMap = new ObservableCollection<FloorMapInfo>(Enumerable.Range(1, 128).Select(
                x => new FloorMapInfo { Floor = x, FloorName = floorMapping.ContainsKey(x) ? floorMapping[x] : x.ToString(), Selected = Floors.Contains(x) }));

            FloorCount = FloorMap.Count(x => x.Selected);

            FloorDetails = SetFloorDetails();
            RaisePropertyChanged(() => FloorCount);
            RaisePropertyChanged(() => FloorDetails);
        }

        public static ElevatorFloorEntryViewModel Create(Dictionary<int, string> floorMapping, List<int> floors)
        {
            // The constructor is protected, so instances come from this factory, which has
            // DevExpress build the view-model proxy.
            return ViewModelSource.Create<ElevatorFloorEntryViewModel>(() => new ElevatorFloorEntryViewModel(floorMapping, floors));
        }

        /// <summary>
        /// Gets floor details from the <see cref="FloorMap" /> for each floor and updates the floor details and the floor count
        /// </summary>
        public void UpdateSelected()
        {
            FloorCount = FloorMap.Count(x => x.Selected);

            FloorDetails = SetFloorDetails();
            RaisePropertyChanged(() => FloorCount);
            RaisePropertyChanged(() => FloorDetails);
        }

        /// <summary>
        /// Updates the existing floor map with an updated floor mapping
        /// </summary>
        /// <param name="floorMapping">Dictionary that contains mapping of floors to floor</param>
        public void UpdateMapping(Dictionary<int, string> floorMapping)
        {
            // Reads the current selection before the map is replaced, so the checked floors carry
            // over under their new names.
            Floors = FloorMap.Where(x => x.Selected).Select(y => y.Floor).ToList();
            // Builds a new collection instead of renaming the entries in place.
            FloorMap = new ObservableCollection<FloorMapInfo>(Enumerable.Range(1, 128).Select(
                    x => new FloorMapInfo { Floor = x, FloorName = floorMapping.ContainsKey(x) ? floorMapping[x] : x.ToString(), Selected = Floors.Contains(x) }));

            FloorCount = FloorMap.Count(x => x.Selected);

            FloorDetails = SetFloorDetails();
            RaisePropertyChanged(() => FloorCount);
            RaisePropertyChanged(() => FloorDetails);
        }

        public string SetFloorDetails()
        {
            StringBuilder details = new StringBuilder();

            // Names come out in floor order, and only from selected floors with a non-empty name.
            // For example, with "Lobby" and "3" selected the result is "Lobby,3", and with nothing
            // selected it is an empty string.
            FloorMap.Where(x => x.Selected && !string.IsNullOrEmpty(x.FloorName)).Select(y => y.FloorName).ForEach(x => details.Append(x + ","));

            // Each name is appended with a trailing comma, and TrimEnd removes the final one.
            return details.ToString().TrimEnd(',');
        }

        public class FloorMapInfo
        {
            public virtual int Floor { get; set; }

            public virtual bool Selected { get; set; }

            public virtual string FloorName { get; set; }

            /// <summary>
            /// Defaults to true, and no code here changes it.
            /// </summary>
            public virtual bool IsEnabled { get; set; } = true;
        }

        /// <summary>
        /// Whether the schedule element is being submitted or not, used to check if the schedule is empty
        /// </summary>
        public bool IsSubmitting
        {
            get => isSubmitting; set
            {
                isSubmitting = value;
                RaisePropertyChanged(() => IsSubmitting);
                // Raising a change on ScheduleKey makes its bindings refresh, so the error appears
                // or clears as soon as submitting starts or stops.
                RaisePropertyChanged(() => ScheduleKey);
            }
        }

        public IEnumerable GetErrors(string propertyName)
        {
            // A null property name asks for errors on the whole object, and it reaches the same
            // check as ScheduleKey.
            if (propertyName == null || propertyName == "ScheduleKey")
            {
                // Only a null key fails this check. An empty string passes.
                if (IsSubmitting && ScheduleKey == null)
                {
                    return new[] { Resources.Please_select_a_schedule };
                }
            }
            return null;
        }

        /// <summary>
        /// Asks for errors with a null name, so it is true exactly when submitting with no schedule
        /// key.
        /// </summary>
        public bool HasErrors => GetErrors(null) != null;

        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        private void RaiseErrorsChanged(string propertyName)
        {
            ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
        }
    }
}
