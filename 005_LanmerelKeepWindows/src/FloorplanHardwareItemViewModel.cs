/*
 * View model for one hardware badge on the floorplan. It combines layout values from the wrapped
 * item with live state: status, message, alarm rows and trigger flags that EventReceived pulses.
 * Computed properties such as Margin and AlarmOrEvent get explicit change notifications when their
 * inputs change.
 */
using DevExpress.Mvvm;
using Lanmerel.Keep.WebApi.Model;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using DevExpress.Mvvm.Internal;
using DevExpress.Mvvm.POCO;
using Lanmerel.Keep.WebApi;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// Represents a site item on the floorplan
    /// </summary>
    public class FloorplanHardwareItemViewModel : FloorplanItemViewModel<FloorplanHardwareItemInfo>, IHardwareStatus
    {
        public virtual BaseInfo Hardware { get; set; }


        public string HardwareType
        {
            get => GetItemProperty(() => HardwareType);
            set => SetItemProperty(() => HardwareType, value);
        }

        public virtual string EventKey { get; set; }



        public virtual string StatusText { get; set; }
        public virtual string StatusColor { get; set; }

        /// <summary>
        /// Computed from the collection each time it is read.
        /// </summary>
        public virtual bool HasAlarms => ActiveAlarms.Any();

        public virtual string ConnectedTo { get; set; }
        /// <summary>
        /// The badge counts as visible once a hardware type is present.
        /// </summary>
        public bool IsVisible => HardwareType != null;
        public virtual byte[] Image { get; set; }

        public virtual string Message
        {
            get => GetProperty(() => Message);
            set
            {
                SetProperty(() => Message, value);
                // Margin is computed from Message, so its binding must be told to refresh here.
                RaisePropertyChanged(() => Margin);
            }
        }

        public virtual string DisplayColour { get; set; }
        /// <summary>
        /// Shifts the label left by twice the message length, so longer text stays centred. For
        /// "Door" (length 4) the margin is (-8, -20, 0, 0); a null message gives (0, -20, 0, 0).
        /// </summary>
        public virtual Thickness Margin => new(Message?.Length * -1 * 2 ?? 0, -20, 0, 0);
        public bool IsAlarm { get; set; }

        /// <summary>
        /// True only when an event key is set and the item is flagged as an alarm.
        /// </summary>
        public virtual bool AlarmOrEvent => EventKey != null && IsAlarm;

        public virtual ObservableCollection<HardwareStatus> Status { get; set; } = new();

        public virtual ObservableCollection<FloorPlanAlarmItemViewModel> ActiveAlarms { get; set; } = new();

        public virtual bool TriggerEventReceived { get; set; }

        public virtual bool TriggerAlarmReceived { get; set; }

        public void EventReceived()
        {
            // AlarmOrEvent is computed and IsAlarm raises no notification, so the refresh is
            // raised by hand.
            RaisePropertyChanged(() => AlarmOrEvent);
            if (IsAlarm)
            {
                // Setting true then false raises two change notifications, so the view sees a
                // rising edge it can animate on, and the flag is left reset for the next event.
                TriggerAlarmReceived = true;
                TriggerAlarmReceived = false;
                return;
            }

            TriggerEventReceived = true;
            TriggerEventReceived = false;
        }

        /// <summary>
        /// Uses the common name of the single "Hardware" link. SingleOrDefault throws if more than
        /// one such link exists, and the code falls back to the item's own CommonName when there is
        /// none.
        /// </summary>
        public string Tooltip => Item.ObjectLinks?.SingleOrDefault(x => x.Relation == "Hardware")?.CommonName ?? CommonName;


        protected FloorplanHardwareItemViewModel(FloorplanHardwareItemInfo floorplanHardwareItem) : base(floorplanHardwareItem)
        {
        }

        public static FloorplanHardwareItemViewModel Create(FloorplanHardwareItemInfo floorplanHardwareItem = null)
        {
            // The item may be null.
            return ViewModelSource.Create(() => new FloorplanHardwareItemViewModel(floorplanHardwareItem));
        }
    }
}
