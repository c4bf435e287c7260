/*
 * Wraps a visit record for one grid row. It exposes fields of the wrapped VisitInfo, with times
 * converted to local time, and adds host and building names taken from its object links and
 * brushes picked by visit status. The constructor wraps each attendee in a VisitorItem and then
 * builds VisitorSimplified, a multi-line text of every visitor's name, status and check-in or
 * check-out times. UpdatePrintTemplate rebuilds that text, and UpdateItem makes bindings re-read
 * every property. VisitorItem turns an attendee's status into a label, a time line and a glyph.
 */
using DevExpress.Xpf.Core;
using Lanmerel.Keep.Windows.Properties;
using Lanmerel.Keep.WebApi.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Lanmerel.Keep.Windows
{
    public class VisitsListItemViewModel : InfoViewModel<VisitInfo>
    {
        #region properties
        public System.Collections.ObjectModel.ObservableCollection<VisitorItem> Visitors { get; set; }
        /// <summary>
        /// The setter appends the value and a line break to the buffer instead of replacing it, and
        /// treats null as empty; the getter returns everything appended since the last Clear.
        /// </summary>
        public string VisitorSimplified { get { return _VisitorSimplified.ToString(); } set { _VisitorSimplified.Append(value ?? "").AppendLine(); } }
        System.Text.StringBuilder _VisitorSimplified { get; set; } = new System.Text.StringBuilder();
        /// <summary>
        /// Each read builds a new brush from Status, with Passed, Active and every other value each
        /// getting its own colour; the two brush properties below follow the same shape.
        /// </summary>
        public virtual SolidColorBrush RowColor
        {
            get 
            {
                if(Status == VisitStatus.Passed)
                    return new SolidColorBrush(Colors.DarkSalmon);
                else if (Status == VisitStatus.Active)
                    return new SolidColorBrush(Colors.PowderBlue);
                else
                    return new SolidColorBrush(Colors.LightGoldenrodYellow);
            }
        }
        public virtual SolidColorBrush SelectedRowColor
        {
            get
            {
                if (Status == VisitStatus.Passed)
                    return new SolidColorBrush(Colors.LightCoral);
                else if (Status == VisitStatus.Active)
                    return new SolidColorBrush(Colors.LightBlue);
                else
                    return new SolidColorBrush(Colors.PaleGoldenrod);
            }
        }
        public virtual SolidColorBrush SelectedCellColor
        {
            get
            {
                if (Status == VisitStatus.Passed)
                    return new SolidColorBrush(Colors.Tomato);
                else if (Status == VisitStatus.Active)
                    return new SolidColorBrush(Colors.SkyBlue);
                else
                    return new SolidColorBrush(Colors.Wheat);
            }
        }

        public VisitStatus Status => GetItemProperty(() => Status);
        public string Name => GetItemProperty(() => CommonName);
        /// <summary>
        /// Both times go through ToLocalTime on every read, so the displayed value follows the
        /// machine's time zone.
        /// </summary>
        public DateTime StartingOn => GetItemProperty(() => StartingOn).ToLocalTime();
        public DateTime EndingOn => GetItemProperty(() => EndingOn).ToLocalTime();
        public bool IsAllDay => GetItemProperty(() => IsAllDay);
        public string Location => GetItemProperty(() => Location);
        public string Host => GetHosts();
        /// <summary>
        /// Returns an empty string when no link has relation "Building" or its name is null;
        /// SingleOrDefault throws if more than one link has it.
        /// </summary>
        public string Building => Item.ObjectLinks.SingleOrDefault(x => x.Relation == "Building")?.CommonName ?? "";
        #endregion properties

        public VisitsListItemViewModel(VisitInfo visitInfo, IEnumerable<AttendeeInfo> visitors) : base(visitInfo)
        {
            // Visitors must be filled before UpdatePrintTemplate runs, because that method reads
            // it to build VisitorSimplified.
            Visitors = new System.Collections.ObjectModel.ObservableCollection<VisitorItem>(visitors.Select(x => new VisitorItem(x)));
            UpdatePrintTemplate();
        }
        public void UpdatePrintTemplate()
        {
            // Clearing first makes repeated calls rebuild the text rather than list the visitors a
            // second time, since the setter only appends.
            if (!string.IsNullOrEmpty(VisitorSimplified))
            {
                _VisitorSimplified.Clear();
            }

            foreach (var visitor in Visitors)
            {
                // Each time part starts with its own line break and is empty when no time is
                // recorded.
                var checkIn = visitor.Attendee.CheckedInOn.HasValue ? $"\n{Resources.Checked_In_At} : {visitor.Attendee.CheckedInOn.Value.ToLocalTime()}" : "";
                var checkOut = visitor.Attendee.CheckedOutOn.HasValue ? $"\n{Resources.Checked_Out_At} : {visitor.Attendee.CheckedOutOn.Value.ToLocalTime()}" : "";

                // Example: a visitor named Ann with no times adds "Ann(" plus her status label
                // plus ")\n", and the setter then adds one more line break after it.
                VisitorSimplified = visitor.CommonName + "(" + visitor.Status + ")" + checkIn + checkOut + "\n";
            }
        }
        public void UpdateItem()
        {
            // A null property name raises PropertyChanged for all properties, so bindings re-read
            // every value, including computed ones such as the row brushes and Host.
            RaisePropertyChanged(null);
        }

        /// <summary>
        /// Example: links to hosts A and B give "A\nB\n", and a visit with no host links gives an
        /// empty string.
        /// </summary>
        public string GetHosts()
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder(); 
            foreach (var ol in Item.ObjectLinks.Where(x => x.Relation == "Host"))
            {
                 sb.Append(ol.CommonName + "\n");
            }

            return sb.ToString();
        }

        /// <summary>
        /// Wraps one attendee: CommonName is copied once at construction, while Status, InOutTime
        /// and StatusGlyph read Attendee on every access.
        /// </summary>
        public class VisitorItem
        
        {
            public string CommonName { get; set; }
            public bool IsInOrOut { get; set; }
            public AttendeeInfo Attendee { get; set; }

            /// <summary>
            /// Maps the four known statuses to localized labels and any other value to an empty
            /// string.
            /// </summary>
            public string Status
            {
                get
                {
                    if (Attendee.Status == AttendeeStatus.Confirmed)
                        return Resources.Confirmed;
                    else if (Attendee.Status == AttendeeStatus.Unconfirmed)
                        return Resources.Unconfirmed;
                    else if (Attendee.Status == AttendeeStatus.CheckedIn)
                        return Resources.Checked_In;
                    else if (Attendee.Status == AttendeeStatus.CheckedOut)
                        return Resources.Checked_Out;
                    else
                        return "";
                }
            }

            /// <summary>
            /// Only checked-in and checked-out attendees get a line, shown as a local short time; a
            /// missing timestamp leaves only the label and colon.
            /// </summary>
            public string InOutTime
            {
                get
                {
                    if (Attendee.Status == AttendeeStatus.CheckedIn)
                        return $"{Resources.Checked_In_At}: {Attendee.CheckedInOn?.ToLocalTime().ToShortTimeString()}";
                    else if (Attendee.Status == AttendeeStatus.CheckedOut)
                        return $"{Resources.Checked_Out_At}: {Attendee.CheckedOutOn?.ToLocalTime().ToShortTimeString()}";
                    else return "";
                }
            }

            public ImageSource StatusGlyph
            {
                get
                {
                    // Reading this getter also sets IsInOrOut: false for confirmed or unconfirmed,
                    // true for checked in or out, and unchanged for any other status, which gets
                    // no glyph.
                    if (Attendee.Status == AttendeeStatus.Confirmed)
                    {
                        IsInOrOut = false;
                        return DXImageHelper.GetImageSource("/Images/Actions/Apply_16x16.png");
                    }
                    else if (Attendee.Status == AttendeeStatus.Unconfirmed)
                    {
                        IsInOrOut = false;
                        return DXImageHelper.GetImageSource("/Images/Actions/Cancel_16x16.png");
                    }
                    else if (Attendee.Status == AttendeeStatus.CheckedIn)
                    {
                        IsInOrOut = true;
                        // The checked-in glyph is loaded from this assembly's resources by pack
                        // URI; the other glyphs come from the DevExpress image set.
                        return new BitmapImage(new Uri("pack://application:,,,/Lanmerel.Keep.Windows;component/Images/16/Right_16.png"));
                    }
                    else if (Attendee.Status == AttendeeStatus.CheckedOut)
                    {
                        IsInOrOut = true;
                        return DXImageHelper.GetImageSource("/Images/Spreadsheet/EditingFillLeft_16x16.png");
                    }
                    else
                        return null;
                }
            }

            public VisitorItem(AttendeeInfo attendee)
            {
                Attendee = attendee;
                // A null attendee is accepted here and leaves CommonName null.
                CommonName = attendee?.CommonName;
            }
        }
    }
}
