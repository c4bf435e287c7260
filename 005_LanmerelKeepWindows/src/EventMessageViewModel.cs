/*
 * Wraps one event message record for display in a grid, exposing its fields as bindable properties
 * and deriving a status text, a priority colour and camera and floorplan menu state from them.
 * Instances are meant to be built through Create, which goes through DevExpress ViewModelSource so
 * virtual properties raise change notifications and call their matching On...Changed methods.
 * Create also decodes the BSON payload into EventData once, at construction. Assigning
 * AlarmAcknowledgements, AlarmPriorityDefaults, CameraBarItems or FloorplanBarItems notifies the
 * properties derived from them, so bindings on Status, DisplayColour and the camera and floorplan
 * flags refresh.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using System.Dynamic;
using System.Linq;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Bars;
using Lanmerel.Keep.Windows.Properties;
using Lanmerel.Keep.WebApi.Model;
using Newtonsoft.Json;

namespace Lanmerel.Keep.Windows
{
    public class EventMessageViewModel : BaseViewModel<EventMessageData>
    {
        public EventMessageViewModel(EventMessageData item)
            : base(item)
        {
        }

        /// <summary>
        /// Builds the POCO proxy rather than calling the constructor directly, so the virtual
        /// properties below get change notification; a null EventDataBsonBase64 leaves EventData
        /// null.
        /// </summary>
        public static EventMessageViewModel Create(EventMessageData data)
        {
            var result = ViewModelSource.Create(() => new EventMessageViewModel(data));
            if (result.EventDataBsonBase64 != null)
            {
                // Decoded only here, so a later change to EventDataBsonBase64 does not update
                // EventData.
                result.EventData = ObjectPersistence.BsonBase64To<ExpandoObject>(result.EventDataBsonBase64);
            }
            return result;
        }

        #region PROPERTIES

        /// <summary>
        ///     Alarm Acknowledgements str
        /// </summary>
        [Display(AutoGenerateField = false)]
        public AlarmAcknowledgementItem[] AlarmAcknowledgements
        {
            get => GetItemProperty(() => AlarmAcknowledgements);
            set
            {
                SetItemProperty(() => AlarmAcknowledgements, value);
                // Status is computed from AlarmAcknowledgements, so its binding must be told to
                // re-read whenever the array is replaced.
                RaisePropertyChanged(() => Status);
            }
        }

        [Display(AutoGenerateField = false)]
        public virtual ObservableCollection<PropertyViewModel> Properties { get; set; } =
            new ObservableCollection<PropertyViewModel>();

        /// <summary>
        /// Checks run in order: any acknowledgement that closes the event gives Closed, otherwise a
        /// comment equal to the localized Alarm_viewed text gives Acknowledged, otherwise Active
        /// when acknowledgement is required, else null. A null acknowledgement array skips the
        /// first two checks because null == true is false.
        /// </summary>
        [Display(AutoGenerateField = false)]
        public string Status => AlarmAcknowledgements?.Any(x => x.CloseEvent) == true ? Resources.Closed :
            AlarmAcknowledgements?.Any(x => x.Comment == Resources.Alarm_viewed) == true ? Resources.Acknowledged :
                RequiresAcknowledgement ? Resources.Active : null;

        [Display(Name = "Requires_Acknowledgement", ResourceType = typeof(Resources))]
        public bool RequiresAcknowledgement
        {
            get => GetItemProperty(() => RequiresAcknowledgement);
            set => SetItemProperty(() => RequiresAcknowledgement, value);
        }

        [Display(Name = nameof(Resources.Occurred_On), ResourceType = typeof(Resources))]
        public DateTime OccurredOn
        {
            get => GetItemProperty(() => OccurredOn);
            set => SetItemProperty(() => OccurredOn, value);
        }

        [Display(Name = nameof(Resources.Occurred_On), ResourceType = typeof(Resources))]
        public DateTime OccurredOnLocal => GetItemProperty(() => OccurredOn).ToLocalTime();
        
        [Display(Name = nameof(Resources.Message), ResourceType = typeof(Resources))]
        public string MessageLong
        {
            get => GetItemProperty(() => MessageLong);
            set => SetItemProperty(() => MessageLong, value);
        }

        [Display(Name = nameof(Resources.Instance_Folder), ResourceType = typeof(Resources))]
        public virtual string FolderCommonName { get; set; }

        [Display(Name = nameof(Resources.Application), ResourceType = typeof(Resources))]
        public virtual string Application
        {
            // SingleOrDefault throws if more than one link has the PublishingApp relation; no
            // matching link, or a null link array, yields the Missing text.
            get => Item.ObjectLinks?.SingleOrDefault(x => x.Relation == "PublishingApp")?.CommonName ??
                   Resources.Missing;
            set { }
        }

        [Display(Name = nameof(Resources.Event_Type), ResourceType = typeof(Resources))]
        public virtual string EventType
        {
            // Same lookup as Application but for the PublishingEventType relation, with the same
            // throw on duplicate links.
            get => Item.ObjectLinks?.SingleOrDefault(x => x.Relation == "PublishingEventType")?.CommonName ??
                   Resources.Missing;
            set { }
        }

        [Display(Name = "Priority")]
        public int Priority
        {
            get => GetItemProperty(() => Priority);
            set => SetItemProperty(() => Priority, value);
        }

        [Display(Name = "Acknowledged")]
        public virtual bool Acknowledged { get; set; }

        [Display(AutoGenerateField = false)]
        public string AppKey
        {
            get => GetItemProperty(() => AppKey);
            set => SetItemProperty(() => AppKey, value);
        }

        [Display(AutoGenerateField = false)]
        public string EventDataBsonBase64
        {
            get => GetItemProperty(() => EventDataBsonBase64);
            set => SetItemProperty(() => EventDataBsonBase64, value);
        }

        [Display(AutoGenerateField = false)]
        public string EventTypeKey
        {
            get => GetItemProperty(() => EventTypeKey);
            set => SetItemProperty(() => EventTypeKey, value);
        }

        [Display(AutoGenerateField = false)]
        public string MessageShort
        {
            get => GetItemProperty(() => MessageShort);
            set => SetItemProperty(() => MessageShort, value);
        }

        public bool HasProperties => Properties.Any();
        
        public virtual ExpandoObject EventData { get; set; }

        public ObjectLinkItem[] ObjectLinks
        {
            get => GetItemProperty(() => ObjectLinks);
            set => SetItemProperty(() => ObjectLinks, value);
        }

        /// <summary>
        /// Picks the colour of the highest default whose Priority is at or below this message's
        /// Priority. Example: defaults at 0, 50 and 100 with Priority 70 give the 50 entry's
        /// colour; Priority -5 matches none and falls back to White, as does a null collection.
        /// </summary>
        public virtual string DisplayColour => AlarmPriorityDefaults?.OrderByDescending(x => x.Priority)
            .FirstOrDefault(x => x.Priority <= Priority)?.Color.ToString() ?? "White";

        #endregion

        public virtual ObservableCollection<AlarmPriorityDefaultItemViewModel> AlarmPriorityDefaults { get; set; }

        /// <summary>
        /// Called by the POCO proxy when AlarmPriorityDefaults is assigned, since DisplayColour
        /// depends on it.
        /// </summary>
        protected void OnAlarmPriorityDefaultsChanged()
        {
            RaisePropertyChanged(() => DisplayColour);
        }
        
        public virtual List<BarItem> CameraBarItems { get; set; } = new List<BarItem>();

        /// <summary>
        /// Invoked by the POCO proxy only when CameraBarItems is assigned a new list; adding items
        /// to the existing list raises nothing, so the three camera properties would not refresh.
        /// </summary>
        public void OnCameraBarItemsChanged()
        {
            RaisePropertyChanged(() => CameraBarItem);
            RaisePropertyChanged(() => HasCamera);
            RaisePropertyChanged(() => HasCameras);
        }
        
        public virtual BarItem CameraBarItem => CameraBarItems.FirstOrDefault();
        
        /// <summary>
        /// HasCamera and HasCameras split on count, exactly one item versus two or more; with a
        /// null list both are false.
        /// </summary>
        public bool HasCamera => CameraBarItems?.Count() == 1;

        public bool HasCameras => CameraBarItems?.Count() > 1;

        public virtual List<BarItem> FloorplanBarItems { get; set; } = new List<BarItem>();

        /// <summary>
        /// Same role as OnCameraBarItemsChanged for the floorplan list, with the same rule that
        /// only replacing the list refreshes the floorplan properties.
        /// </summary>
        public void OnFloorplanBarItemsChanged()
        {
            RaisePropertyChanged(() => FloorplanBarItem);
            RaisePropertyChanged(() => HasFloorplan);
            RaisePropertyChanged(() => HasFloorplans);
        }
        
        public virtual BarItem FloorplanBarItem => FloorplanBarItems.FirstOrDefault();
        
        public bool HasFloorplan => FloorplanBarItems?.Count() == 1;

        public bool HasFloorplans => FloorplanBarItems?.Count() > 1;

        public override string InFolderKey
        {
            get => GetItemProperty(() => InFolderKey);
            set => SetItemProperty(() => InFolderKey, value);
        }
    }
}
