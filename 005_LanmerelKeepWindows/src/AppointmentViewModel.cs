/*
 * Wraps a VisitInfo so its fields can be bound as plain properties, reading and writing through
 * the base class's item accessors. Date values are shown in local time, and Label exposes the
 * visit status as an integer.
 */
using Lanmerel.Keep.WebApi.Model;
using System;
using System.Linq.Expressions;

namespace Lanmerel.Keep.Windows
{
    public class AppointmentViewModel : BaseViewModel<VisitInfo>
    {
        public string Location
        {
            get => GetItemProperty(() => Location);
            set => SetItemProperty(() => Location, value);
        }

        public DateTime EndingOn
        {
            // Reads convert to local time. A write with Unspecified kind, such as a picker value
            // of 09:00 with no zone, is only tagged Local and not shifted, so it reads back as
            // 09:00.
            get => GetItemProperty(() => EndingOn).ToLocalTime();
            set => SetItemProperty(() => EndingOn, value.Kind == DateTimeKind.Unspecified ? DateTime.SpecifyKind(value, DateTimeKind.Local) : value);
        }

        public DateTime StartingOn
        {
            get => GetItemProperty(() => StartingOn).ToLocalTime();
            set => SetItemProperty(() => StartingOn, value.Kind == DateTimeKind.Unspecified ? DateTime.SpecifyKind(value, DateTimeKind.Local) : value);
        }

        public bool IsAllDay
        {
            get => GetItemProperty(() => IsAllDay);
            set => SetItemProperty(() => IsAllDay, value);
        }

        public int Label
        {
            // Any int is cast straight to VisitStatus. The setter raises the change itself because
            // it writes Item directly instead of going through SetItemProperty.
            get => (int)Item.Status;
            set
            {
                Item.Status = (VisitStatus)value;
                RaisePropertyChanged(() => Label);
            }
        }

        public PersonInfo Host
        {
            get => GetItemProperty(() => Host);
            set => SetItemProperty(() => Host, value);
        }

        public System.Collections.Generic.IEnumerable<AttendeeItem> Attendees
        {
            get => GetItemProperty(() => Attendees);
            set => SetItemProperty(() => Attendees, value);
        }

        /// <summary>
        /// The parameterless form builds the view model over a new, empty VisitInfo.
        /// </summary>
        public AppointmentViewModel() : base(new()) { }

        public AppointmentViewModel(VisitInfo item) : base(item) { }
    }
}
