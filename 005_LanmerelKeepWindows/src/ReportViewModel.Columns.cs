/*
 * Builds the list of columns a report can offer, driven by the report's ReportType, AssociatedType
 * and DateType and, for week reports, its own CommonName. SetColumns empties AvailableColumns and
 * appends one AssociationViewModel per column, in blocks chosen by plain string tests. It then
 * swaps in a new ObservableCollection holding the same entries ordered by their display label. The
 * blocks are independent ifs rather than an else-chain, so a report whose ReportType and
 * AssociatedType name different kinds collects the columns of both. Each entry pairs a localized
 * label (CommonName) with a Key string, and the two need not share a name.
 */
using Lanmerel.Keep.WebApi.Model;
using System.Collections.ObjectModel;
using System.Linq;

namespace Lanmerel.Keep.Windows
{
  public partial class ReportViewModel : GenericDocumentViewModel<GenericInfo, ReportModel>
  {
    /// <summary>
    /// Rebuilds AvailableColumns from scratch on each call, so it must be called again after
    /// ReportType, AssociatedType, DateType, CommonName or Filters change if the list is to follow
    /// them. The tests use == on strings, which is ordinal and case-sensitive, and a null or
    /// unmatched ReportType matches no block. Example: ReportType "Cards", AssociatedType null and
    /// DateType other than "Week" run only the Cards block, giving 11 columns. If no test matches,
    /// the result is an empty collection. Repeated keys are not removed: ReportType "AccessLevels"
    /// with AssociatedType "AccessLevelEntries" gives 9 entries, with ElevatorAccessLevel, Reader
    /// and Schedule each present twice.
    /// </summary>
    public void SetColumns()
    {
      // Every block below appends, so without this a second call would stack a fresh copy of each
      // column onto the previous list. This clears whichever instance the property holds now,
      // which after an earlier call is the sorted collection created at the end of that call.
      AvailableColumns.Clear();

      // Taken when either type names access-level entries. It can therefore also run beside the
      // AccessLevel block further down, when that report is associated with entries.
      if(ReportType == "AccessLevelEntries" || AssociatedType == "AccessLevelEntries")
      {
        // Every column is built the same way, from a fresh empty BaseInfo and the flag true; only
        // the label and the Key differ. The Key is what tells columns apart, and the label decides
        // the final order.
        AvailableColumns.Add(new AssociationViewModel(new BaseInfo(), true) { CommonName = Properties.Resources.Elevator_Access_Level, Key = "ElevatorAccessLevel" });
        AvailableColumns.Add(new AssociationViewModel(new BaseInfo(), true) { CommonName = Properties.Resources.Reader, Key = "Reader" });
        AvailableColumns.Add(new AssociationViewModel(new BaseInfo(), true) { CommonName = Properties.Resources.Schedule, Key = "Schedule" });
      }
      // Gives the access-level list its start and end date columns, plus the three columns it
      // shares with the entries block above.
      if (ReportType == "AccessLevels" || AssociatedType == "AccessLevels")
      {
        AvailableColumns.Add(new AssociationViewModel(new BaseInfo(), true) { CommonName = Properties.Resources.Access_Level, Key = "AccessLevel" });
        AvailableColumns.Add(new AssociationViewModel(new BaseInfo(), true) { CommonName = Properties.Resources.Elevator_Access_Level, Key = "ElevatorAccessLevel" });
        AvailableColumns.Add(new AssociationViewModel(new BaseInfo(), true) { CommonName = Properties.Resources.End_Date, Key = "EndsOn" });
        AvailableColumns.Add(new AssociationViewModel(new BaseInfo(), true) { CommonName = Properties.Resources.Reader, Key = "Reader" });
        AvailableColumns.Add(new AssociationViewModel(new BaseInfo(), true) { CommonName = Properties.Resources.Schedule, Key = "Schedule" });
        AvailableColumns.Add(new AssociationViewModel(new BaseInfo(), true) { CommonName = Properties.Resources.Start_Date, Key = "StartsOn" });
      }
      // Taken only on ReportType, never on AssociatedType. Example: ReportType "AccessLevel" with
      // AssociatedType "AccessLevelEntries" gets 3 columns from the first block and 7 here, 10 in
      // all.
      if (ReportType == "AccessLevel")
      {
        AvailableColumns.Add(new AssociationViewModel(new BaseInfo(), true) { CommonName = Properties.Resources.Access_Level, Key = "AccessLevel" });
        AvailableColumns.Add(new AssociationViewModel(new BaseInfo(), true) { CommonName = Properties.Resources.End_Date, Key = "EndsOn" });
        AvailableColumns.Add(new AssociationViewModel(new BaseInfo(), true) { CommonName = Properties.Resources.Start_Date, Key = "StartsOn" });
        AvailableColumns.Add(new AssociationViewModel(new BaseInfo(), true) { CommonName = Properties.Resources.Active_On, Key = "ActiveOn" });
        AvailableColumns.Add(new AssociationViewModel(new BaseInfo(), true) { CommonName = Properties.Resources.Expires_On, Key = "ExpiresOn" });
        AvailableColumns.Add(new AssociationViewModel(new BaseInfo(), true) { CommonName = Properties.Resources.Display_Card_Number, Key = "DisplayedCardNumber" });
        AvailableColumns.Add(new AssociationViewModel(new BaseInfo(), true) { CommonName = Properties.Resources.Encoded_Card_Number, Key = "EncodedCardNumber" });

        // When AssociatedType is "AccessLevelEntries", the first block has already added
        // ElevatorAccessLevel, so this test keeps that column to a single entry. In every other
        // case this is where an AccessLevel report gets it.
        if (AssociatedType != "AccessLevelEntries")
        {
          AvailableColumns.Add(new AssociationViewModel(new BaseInfo(), true) { CommonName = Properties.Resources.Elevator_Access_Level, Key = "ElevatorAccessLevel" });
        }
      }
      // Card columns. The Active label sits on the IsDisabled key. ExpiresOn and LastUsed each
      // come both as a date and as a days variant under separate keys.
      if (ReportType == "Cards" || AssociatedType == "Cards")
      {
        AvailableColumns.Add(new AssociationViewModel(new BaseInfo(), true) { CommonName = Properties.Resources.Active, Key = "IsDisabled" });
        AvailableColumns.Add(new AssociationViewModel(new BaseInfo(), true) { CommonName = Properties.Resources.Active_On, Key = "ActiveOn" });
        AvailableColumns.Add(new AssociationViewModel(new BaseInfo(), true) { CommonName = Properties.Resources.Display_Card_Number, Key = "DisplayedCardNumber" });
        AvailableColumns.Add(new AssociationViewModel(new BaseInfo(), true) { CommonName = Properties.Resources.Encoded_Card_Number, Key = "EncodedCardNumber" });
        AvailableColumns.Add(new AssociationViewModel(new BaseInfo(), true) { CommonName = Properties.Resources.Expires_On, Key = "ExpiresOn" });
        AvailableColumns.Add(new AssociationViewModel(new BaseInfo(), true) { CommonName = Properties.Resources.Expires_On_Days, Key = "ExpiresOnDays" });
        AvailableColumns.Add(new AssociationViewModel(new BaseInfo(), true) { CommonName = Properties.Resources.Last_Event, Key = "LastEvent" });
        AvailableColumns.Add(new AssociationViewModel(new BaseInfo(), true) { CommonName = Properties.Resources.Last_Used, Key = "LastUsed" });
        AvailableColumns.Add(new AssociationViewModel(new BaseInfo(), true) { CommonName = Properties.Resources.Last_Used_Days, Key = "LastUsedDays" });
        AvailableColumns.Add(new AssociationViewModel(new BaseInfo(), true) { CommonName = Properties.Resources.Manager_Level, Key = "ManagerLevel" });
        AvailableColumns.Add(new AssociationViewModel(new BaseInfo(), true) { CommonName = Properties.Resources.Reader, Key = "Reader" });
      }
      // Events and audit logs share one column set. The condition holds when either type names
      // either kind, and the block still runs only once even if several of the four tests are
      // true.
      if ((ReportType == "Events" || AssociatedType == "Events") || (ReportType == "AuditLogs" || AssociatedType == "AuditLogs"))
      {
        AvailableColumns.Add(new AssociationViewModel(new BaseInfo(), true) { CommonName = Properties.Resources.Access_Levels, Key = "AccessLevels" });
        AvailableColumns.Add(new AssociationViewModel(new BaseInfo(), true) { CommonName = Properties.Resources.Acknowledged, Key = "Acknowledged" });
        AvailableColumns.Add(new AssociationViewModel(new BaseInfo(), true) { CommonName = Properties.Resources.Action, Key = "Action" });
        AvailableColumns.Add(new AssociationViewModel(new BaseInfo(), true) { CommonName = Properties.Resources.Active_On, Key = "ActiveOn" });
        AvailableColumns.Add(new AssociationViewModel(new BaseInfo(), true) { CommonName = Properties.Resources.Badge_Type, Key = "BadgeType" });
        AvailableColumns.Add(new AssociationViewModel(new BaseInfo(), true) { CommonName = Properties.Resources.Controller, Key = "Controller" });
        AvailableColumns.Add(new AssociationViewModel(new BaseInfo(), true) { CommonName = Properties.Resources.Display_Card_Number, Key = "DisplayedCardNumber" });
        AvailableColumns.Add(new AssociationViewModel(new BaseInfo(), true) { CommonName = Properties.Resources.Encoded_Card_Number, Key = "EncodedCardNumber" });
        // The label for OccurredOn is chosen at the moment this runs: Deactivated_On if any filter
        // has Type "CardDeactivation", otherwise Occurred_On. A null Filters makes the ?.
        // expression null, and null == true is false, so it falls back to Occurred_On. Changing
        // Filters later does not relabel the column until SetColumns runs again. Because sorting
        // is by label, the choice also moves the column's position.
        AvailableColumns.Add(new AssociationViewModel(new BaseInfo(), true) { CommonName = Filters?.Any(x => x.Type == "CardDeactivation") == true ? Properties.Resources.Deactivated_On : Properties.Resources.Occurred_On, Key = "OccurredOn" });
        AvailableColumns.Add(new AssociationViewModel(new BaseInfo(), true) { CommonName = Properties.Resources.Person, Key = "Person" });
        AvailableColumns.Add(new AssociationViewModel(new BaseInfo(), true) { CommonName = Properties.Resources.Priority, Key = "Priority" });
        AvailableColumns.Add(new AssociationViewModel(new BaseInfo(), true) { CommonName = Properties.Resources.Message_Long, Key = "MessageLong" });
        AvailableColumns.Add(new AssociationViewModel(new BaseInfo(), true) { CommonName = Properties.Resources.Message_Short, Key = "MessageShort" });
        AvailableColumns.Add(new AssociationViewModel(new BaseInfo(), true) { CommonName = Properties.Resources.Note, Key = "Note" });
        AvailableColumns.Add(new AssociationViewModel(new BaseInfo(), true) { CommonName = Properties.Resources.Reader, Key = "Reader" });
        AvailableColumns.Add(new AssociationViewModel(new BaseInfo(), true) { CommonName = Properties.Resources.Types, Key = "Types" });
        AvailableColumns.Add(new AssociationViewModel(new BaseInfo(), true) { CommonName = Properties.Resources.User, Key = "User" });
      }
      // Input columns. The Address label sits on the SioIndex key, a pairing the Outputs and
      // Readers blocks reuse.
      if (ReportType == "Inputs" || AssociatedType == "Inputs")
      {
        AvailableColumns.Add(new AssociationViewModel(new BaseInfo(), true) { CommonName = Properties.Resources.Address, Key = "SioIndex" });
        AvailableColumns.Add(new AssociationViewModel(new BaseInfo(), true) { CommonName = Properties.Resources.Behaviour, Key = "Behaviour" });
        AvailableColumns.Add(new AssociationViewModel(new BaseInfo(), true) { CommonName = Properties.Resources.Debounce, Key = "Debounce" });
        AvailableColumns.Add(new AssociationViewModel(new BaseInfo(), true) { CommonName = Properties.Resources.Downstream, Key = "Downstream" });
        AvailableColumns.Add(new AssociationViewModel(new BaseInfo(), true) { CommonName = Properties.Resources.Entry_Delay, Key = "EntryDelay" });
        AvailableColumns.Add(new AssociationViewModel(new BaseInfo(), true) { CommonName = Properties.Resources.Exit_Delay, Key = "ExitDelay" });
        AvailableColumns.Add(new AssociationViewModel(new BaseInfo(), true) { CommonName = Properties.Resources.Input, Key = "Input" });
        AvailableColumns.Add(new AssociationViewModel(new BaseInfo(), true) { CommonName = Properties.Resources.Latch_Mode, Key = "LatchMode" });
      }
      if (ReportType == "Outputs" || AssociatedType == "Outputs")
      {
        AvailableColumns.Add(new AssociationViewModel(new BaseInfo(), true) { CommonName = Properties.Resources.Activation_Time, Key = "ActivationTime" });
        AvailableColumns.Add(new AssociationViewModel(new BaseInfo(), true) { CommonName = Properties.Resources.Address, Key = "SioIndex" });
        AvailableColumns.Add(new AssociationViewModel(new BaseInfo(), true) { CommonName = Properties.Resources.Downstream, Key = "Downstream" });
        AvailableColumns.Add(new AssociationViewModel(new BaseInfo(), true) { CommonName = Properties.Resources.Output, Key = "Output" });
      }
      // ReportType "People" always takes this block, but an associated People type is ignored on
      // an Events report. There the Events block already supplies AccessLevels, BadgeType and
      // Person, so the personal contact and address columns are left out and those three are not
      // doubled. An AuditLogs report associated with People still gets this block.
      if ((ReportType == "People" || (AssociatedType == "People" && ReportType != "Events")))
      {
        AvailableColumns.Add(new AssociationViewModel(new BaseInfo(), true) { CommonName = Properties.Resources.Access_Levels, Key = "AccessLevels" });
        AvailableColumns.Add(new AssociationViewModel(new BaseInfo(), true) { CommonName = Properties.Resources.Arrival_Reader, Key = "ArrivalReader" });
        AvailableColumns.Add(new AssociationViewModel(new BaseInfo(), true) { CommonName = Properties.Resources.Arrival_Time, Key = "ArrivalTime" });
        AvailableColumns.Add(new AssociationViewModel(new BaseInfo(), true) { CommonName = Properties.Resources.Area, Key = "Area" });
        AvailableColumns.Add(new AssociationViewModel(new BaseInfo(), true) { CommonName = Properties.Resources.Badge_Type, Key = "BadgeType" });
        AvailableColumns.Add(new AssociationViewModel(new BaseInfo(), true) { CommonName = Properties.Resources.Cards, Key = "Cards" });
        AvailableColumns.Add(new AssociationViewModel(new BaseInfo(), true) { CommonName = Properties.Resources.Card_Used, Key = "CardUsed" });
        AvailableColumns.Add(new AssociationViewModel(new BaseInfo(), true) { CommonName = Properties.Resources.Encoded_Cards, Key = "EncodedCards" });
        // First_Name and Last_Name map to the GivenName and Surname keys, while the home and work
        // fields below keep keys named like their labels.
        AvailableColumns.Add(new AssociationViewModel(new BaseInfo(), true) { CommonName = Properties.Resources.First_Name, Key = "GivenName" });
        AvailableColumns.Add(new AssociationViewModel(new BaseInfo(), true) { CommonName = Properties.Resources.Home_City, Key = "HomeCity" });
        AvailableColumns.Add(new AssociationViewModel(new BaseInfo(), true) { CommonName = Properties.Resources.Home_Country, Key = "HomeCountry" });
        AvailableColumns.Add(new AssociationViewModel(new BaseInfo(), true) { CommonName = Properties.Resources.Home_Email, Key = "HomeEmail" });
        AvailableColumns.Add(new AssociationViewModel(new BaseInfo(), true) { CommonName = Properties.Resources.Home_Phone, Key = "HomePhone" });
        AvailableColumns.Add(new AssociationViewModel(new BaseInfo(), true) { CommonName = Properties.Resources.Home_Postal_Code, Key = "HomePostalCode" });
        AvailableColumns.Add(new AssociationViewModel(new BaseInfo(), true) { CommonName = Properties.Resources.Home_Province, Key = "HomeProvince" });
        AvailableColumns.Add(new AssociationViewModel(new BaseInfo(), true) { CommonName = Properties.Resources.Home_Street, Key = "HomeStreet" });
        AvailableColumns.Add(new AssociationViewModel(new BaseInfo(), true) { CommonName = Properties.Resources.Last_Name, Key = "Surname" });
        AvailableColumns.Add(new AssociationViewModel(new BaseInfo(), true) { CommonName = Properties.Resources.Mobile_Phone, Key = "MobilePhone" });
        AvailableColumns.Add(new AssociationViewModel(new BaseInfo(), true) { CommonName = Properties.Resources.Person, Key = "Person" });
        AvailableColumns.Add(new AssociationViewModel(new BaseInfo(), true) { CommonName = Properties.Resources.Work_City, Key = "WorkCity" });
        AvailableColumns.Add(new AssociationViewModel(new BaseInfo(), true) { CommonName = Properties.Resources.Work_Country, Key = "WorkCountry" });
        AvailableColumns.Add(new AssociationViewModel(new BaseInfo(), true) { CommonName = Properties.Resources.Work_Email, Key = "WorkEmail" });
        AvailableColumns.Add(new AssociationViewModel(new BaseInfo(), true) { CommonName = Properties.Resources.Work_Phone, Key = "WorkPhone" });
        AvailableColumns.Add(new AssociationViewModel(new BaseInfo(), true) { CommonName = Properties.Resources.Work_Postal_Code, Key = "WorkPostalCode" });
        AvailableColumns.Add(new AssociationViewModel(new BaseInfo(), true) { CommonName = Properties.Resources.Work_Province, Key = "WorkProvince" });
        AvailableColumns.Add(new AssociationViewModel(new BaseInfo(), true) { CommonName = Properties.Resources.Work_Street, Key = "WorkStreet" });
      }
      // Visitor columns, selected by ReportType alone. Several labels sit on keys with other
      // names: Visitor on Attendee, Visit on VisitName, Checked_In_At and Checked_Out_At on
      // CheckedIn and CheckedOut, and Location on VisitLocation.
      if ((ReportType == "Attendee"))
      {
        AvailableColumns.Add(new AssociationViewModel(new BaseInfo(), true) { CommonName = Properties.Resources.Visitor, Key = "Attendee" });
        AvailableColumns.Add(new AssociationViewModel(new BaseInfo(), true) { CommonName = Properties.Resources.Display_Card_Number, Key = "DisplayedCardNumber" });
        AvailableColumns.Add(new AssociationViewModel(new BaseInfo(), true) { CommonName = Properties.Resources.Visit, Key = "VisitName" });
        AvailableColumns.Add(new AssociationViewModel(new BaseInfo(), true) { CommonName = Properties.Resources.Checked_In_At, Key = "CheckedIn" });
        AvailableColumns.Add(new AssociationViewModel(new BaseInfo(), true) { CommonName = Properties.Resources.Checked_Out_At, Key = "CheckedOut" });
        AvailableColumns.Add(new AssociationViewModel(new BaseInfo(), true) { CommonName = Properties.Resources.Status, Key = "Status" });
        AvailableColumns.Add(new AssociationViewModel(new BaseInfo(), true) { CommonName = Properties.Resources.Home_Email, Key = "HomeEmail" });
        AvailableColumns.Add(new AssociationViewModel(new BaseInfo(), true) { CommonName = Properties.Resources.Work_Email, Key = "WorkEmail" });
        AvailableColumns.Add(new AssociationViewModel(new BaseInfo(), true) { CommonName = Properties.Resources.Home_Phone, Key = "HomePhone" });
        AvailableColumns.Add(new AssociationViewModel(new BaseInfo(), true) { CommonName = Properties.Resources.Work_Phone, Key = "WorkPhone" });
        AvailableColumns.Add(new AssociationViewModel(new BaseInfo(), true) { CommonName = Properties.Resources.Mobile_Phone, Key = "MobilePhone" });
        AvailableColumns.Add(new AssociationViewModel(new BaseInfo(), true) { CommonName = Properties.Resources.Building, Key = "Building" });
        AvailableColumns.Add(new AssociationViewModel(new BaseInfo(), true) { CommonName = Properties.Resources.Location, Key = "VisitLocation" });
        AvailableColumns.Add(new AssociationViewModel(new BaseInfo(), true) { CommonName = Properties.Resources.Hosts, Key = "Hosts" });
      }
      // Reader columns. As in Inputs and Outputs, the Address label is the SioIndex key.
      if (ReportType == "Readers" || AssociatedType == "Readers")
      {
        AvailableColumns.Add(new AssociationViewModel(new BaseInfo(), true) { CommonName = Properties.Resources.Address, Key = "SioIndex" });
        AvailableColumns.Add(new AssociationViewModel(new BaseInfo(), true) { CommonName = Properties.Resources.Anti_Passback_Timeout, Key = "AntiPassbackTimeout" });
        // Several labels here are backed by keys with a different name: Anti_Passback_Type uses
        // "DorveviaAntiPassbackType", Online_Access_Method uses "DorveviaReaderAccessMethod" and
        // Reader_Type uses "DorveviaReaderType". Keep each pairing as it is when renaming labels.
        AvailableColumns.Add(new AssociationViewModel(new BaseInfo(), true) { CommonName = Properties.Resources.Anti_Passback_Type, Key = "DorveviaAntiPassbackType" });
        AvailableColumns.Add(new AssociationViewModel(new BaseInfo(), true) { CommonName = Properties.Resources.Controller, Key = "Controller" });
        AvailableColumns.Add(new AssociationViewModel(new BaseInfo(), true) { CommonName = Properties.Resources.Downstream, Key = "Downstream" });
        AvailableColumns.Add(new AssociationViewModel(new BaseInfo(), true) { CommonName = Properties.Resources.Gateway, Key = "Gateway" });
        AvailableColumns.Add(new AssociationViewModel(new BaseInfo(), true) { CommonName = Properties.Resources.Version, Key = "Version" });
        AvailableColumns.Add(new AssociationViewModel(new BaseInfo(), true) { CommonName = Properties.Resources.Offline_Access_Method, Key = "OfflineAccessMethod" });
        AvailableColumns.Add(new AssociationViewModel(new BaseInfo(), true) { CommonName = Properties.Resources.Online_Access_Method, Key = "DorveviaReaderAccessMethod" });
        AvailableColumns.Add(new AssociationViewModel(new BaseInfo(), true) { CommonName = Properties.Resources.Reader, Key = "Reader" });
        AvailableColumns.Add(new AssociationViewModel(new BaseInfo(), true) { CommonName = Properties.Resources.Reader_Type, Key = "DorveviaReaderType" });
      }
      // Schedule columns. The Always label is paired with the IsAlways key.
      if (ReportType == "Schedules" || AssociatedType == "Schedules")
      {
        AvailableColumns.Add(new AssociationViewModel(new BaseInfo(), true) { CommonName = Properties.Resources.Always, Key = "IsAlways" });
        AvailableColumns.Add(new AssociationViewModel(new BaseInfo(), true) { CommonName = Properties.Resources.One_Off_Date, Key = "OneOffDate" });
        AvailableColumns.Add(new AssociationViewModel(new BaseInfo(), true) { CommonName = Properties.Resources.Schedule, Key = "Schedule" });
      }

      // Day-of-week columns depend on DateType alone and are added on top of whatever the type
      // blocks produced. A week report therefore keeps its type columns plus these seven.
      if (DateType == "Week")
      {
        AvailableColumns.Add(new AssociationViewModel(new BaseInfo(), true) { CommonName = Properties.Resources.Sunday, Key = "Sunday" });
        AvailableColumns.Add(new AssociationViewModel(new BaseInfo(), true) { CommonName = Properties.Resources.Monday, Key = "Monday" });
        AvailableColumns.Add(new AssociationViewModel(new BaseInfo(), true) { CommonName = Properties.Resources.Tuesday, Key = "Tuesday" });
        AvailableColumns.Add(new AssociationViewModel(new BaseInfo(), true) { CommonName = Properties.Resources.Wednesday, Key = "Wednesday" });
        AvailableColumns.Add(new AssociationViewModel(new BaseInfo(), true) { CommonName = Properties.Resources.Thursday, Key = "Thursday" });
        AvailableColumns.Add(new AssociationViewModel(new BaseInfo(), true) { CommonName = Properties.Resources.Friday, Key = "Friday" });
        AvailableColumns.Add(new AssociationViewModel(new BaseInfo(), true) { CommonName = Properties.Resources.Saturday, Key = "Saturday" });
      
        // Picks the extra set by comparing the report's own CommonName with a localized resource
        // string, so the match follows the current culture's resource text. A CommonName holding
        // another culture's text will not match. CommonName must be non-null here, since calling
        // Equals on a null reference throws NullReferenceException.
        if (CommonName.Equals(Properties.Resources.Work_Week_Summary_Report))
        {
          // Adds one total per weekday and an overall Total. With the seven day columns, a summary
          // week report has 15 week columns.
          AvailableColumns.Add(new AssociationViewModel(new BaseInfo(), true) { CommonName = Properties.Resources.MondayTotal, Key = "MondayTotal" });
          AvailableColumns.Add(new AssociationViewModel(new BaseInfo(), true) { CommonName = Properties.Resources.TuesdayTotal, Key = "TuesdayTotal" });
          AvailableColumns.Add(new AssociationViewModel(new BaseInfo(), true) { CommonName = Properties.Resources.WednesdayTotal, Key = "WednesdayTotal" });
          AvailableColumns.Add(new AssociationViewModel(new BaseInfo(), true) { CommonName = Properties.Resources.ThursdayTotal, Key = "ThursdayTotal" });
          AvailableColumns.Add(new AssociationViewModel(new BaseInfo(), true) { CommonName = Properties.Resources.FridayTotal, Key = "FridayTotal" });
          AvailableColumns.Add(new AssociationViewModel(new BaseInfo(), true) { CommonName = Properties.Resources.SaturdayTotal, Key = "SaturdayTotal" });
          AvailableColumns.Add(new AssociationViewModel(new BaseInfo(), true) { CommonName = Properties.Resources.SundayTotal, Key = "SundayTotal" });
          AvailableColumns.Add(new AssociationViewModel(new BaseInfo(), true) { CommonName = Properties.Resources.Total_Hours, Key = "Total" });

        }
        // A separate test, not an else-if. Its seven columns include a second use of the Total key
        // with the Total_Hours label, so an advanced week report ends up with 14 week columns. The
        // In and Out keys are labelled as adjusted times and sit beside the ClockIn and ClockOut
        // keys.
        if(CommonName.Equals(Properties.Resources.Advanced_work_week_report))
        {
          AvailableColumns.Add(new AssociationViewModel(new BaseInfo(), true) { CommonName = Properties.Resources.Date, Key = "Date" });
          AvailableColumns.Add(new AssociationViewModel(new BaseInfo(), true) { CommonName = Properties.Resources.In_Time_Adjusted, Key = "In" });
          AvailableColumns.Add(new AssociationViewModel(new BaseInfo(), true) { CommonName = Properties.Resources.Clock_In, Key = "ClockIn" });
          AvailableColumns.Add(new AssociationViewModel(new BaseInfo(), true) { CommonName = Properties.Resources.Out_Time_Adjusted, Key = "Out" });
          AvailableColumns.Add(new AssociationViewModel(new BaseInfo(), true) { CommonName = Properties.Resources.Clock_Out, Key = "ClockOut" });
          AvailableColumns.Add(new AssociationViewModel(new BaseInfo(), true) { CommonName = Properties.Resources.Unpaid_Lunch, Key = "UnpaidLunch" });
          AvailableColumns.Add(new AssociationViewModel(new BaseInfo(), true) { CommonName = Properties.Resources.Total_Hours, Key = "Total" });
        }
      }

      // Sorting is by display label, not by Key, so the final order depends on the current
      // culture's resource text. OrderBy is stable, so entries with equal labels, such as repeated
      // columns, stay in insertion order. A new collection replaces the old one instead of being
      // sorted in place. Anything still holding the earlier instance sees this call's columns in
      // insertion order, because the Clear and Add calls above acted on it, and must read the
      // property again to get the sorted list.
      AvailableColumns = new ObservableCollection<AssociationViewModel>(AvailableColumns.OrderBy(x => x.CommonName));
    }
  }

}
