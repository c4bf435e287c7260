/*
 * Builds the list of report templates a user can pick from in a folder, and opens the chosen one
 * as a document. Create makes the DevExpress POCO view model and sets the folder it works in.
 * Initialize then fills ItemsCollection with one item per template: a GenericInfo whose Values
 * field holds a ReportModel serialized to JSON with Newtonsoft. OpenReport maps the picked item's
 * CommonName to a factory for that template's filter view model and sends the factory in a
 * ShowDocumentRequest, falling back to a plain ReportViewModel when no factory matches. Initialize
 * names the templates with the same resource strings that OpenReport uses as keys, so the two
 * lists must change together.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Core;
using Lanmerel.Keep.JobRunner.Jobs;
using Lanmerel.Keep.WebApi.Model;
using Newtonsoft.Json;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// The POCOViewModel attribute makes DevExpress generate a runtime descendant of this class, so
    /// instances are built through ViewModelSource, as Create does, rather than with new.
    /// </summary>
    [POCOViewModel]
    public class GenerateReportsViewModel : ListViewModel<GenerateReportsItemViewModel>
    {
        /// <summary>
        /// All work here is synchronous, and Task.FromResult returns an already-finished task, so
        /// this method fits the same awaitable pattern as the other Create methods used in
        /// OpenReport. The folder is stored as-is. Initialize dereferences Folder.Key for every
        /// template, so a null folder would make Initialize throw a NullReferenceException.
        /// </summary>
        public static Task<GenerateReportsViewModel> Create(FolderInfo folder)
        {
            // ViewModelSource.Create builds the generated POCO descendant of this class, not a
            // plain instance; properties set below are set on that descendant.
            var viewModel = ViewModelSource.Create(() => new GenerateReportsViewModel());
            viewModel.Caption = Properties.Resources.Generate_Reports;
            viewModel.CaptionImage = DXImageHelper.GetImageSource("/Images/Reports/GroupHeader_16x16.png");
            // This must be set before Initialize runs, because every template created there copies
            // Folder.Key into InFolderKey.
            viewModel.Folder = folder;
            viewModel.TargetName = DocumentHostKey;
            return Task.FromResult(viewModel);
        }

        /// <summary>
        /// Adds the templates in a fixed order, one ItemsCollection.Add per template, and finishes
        /// synchronously. Entries with TypeName "Report" describe their report through ReportType,
        /// AssociatedType, Columns and Filters. Entries with their own TypeName carry at most a
        /// description and a metadata object. Wherever an entry sets both ReportItem and
        /// ReportMetadataType, the type named is the class of the ReportItem instance, so the two
        /// should be changed together.
        /// </summary>
        protected override Task Initialize()
        {
            // This template has its own TypeName and no ReportType, Columns or Filters. Its
            // serialized Values hold only the description and a fresh AccessRequestMetadata with
            // its type.
            ItemsCollection.Add(new GenerateReportsItemViewModel(new GenericInfo()
            {
                CommonName = Properties.Resources.Access_Request_Report,
                TypeName = "AccessRequestReport",
                InFolderKey = Folder.Key,
                Values = JsonConvert.SerializeObject(new ReportModel
                {
                    Description = Properties.Resources.Generates_a_report_for_access_events_that_have_occurred_for_specified_readers_within_a_specified_time_frame,
                    ReportItem = new AccessRequestMetadata(),
                    ReportMetadataType = typeof(AccessRequestMetadata),
                })
            }));

            // NoDuplicates is true here, as it is only for this entry and the two
            // selected-access-level entries further down. The four filters cover person, custom
            // form, active access levels and inactive cardholders, and the three columns are the
            // same as in the readers-for-access-level entry.
            ItemsCollection.Add(new GenerateReportsItemViewModel(new GenericInfo()
            {
                CommonName = Properties.Resources.Access_Rights_for_Person_Report,
                TypeName = "Report",
                InFolderKey = Folder.Key,
                Values = JsonConvert.SerializeObject(new ReportModel
                {
                    Description = Properties.Resources.Generates_a_report_of_all_available_access_for_a_specified_person,
                    ReportType = "People",
                    AssociatedType = "AccessLevelEntries",
                    NoDuplicates = true,
                    Columns = new[]
                    {
                        "Reader",
                        "Schedule",
                        "ElevatorAccessLevel"
                    },
                    Filters = new[] { new ReportFilterModel { Type = "Person" }, new ReportFilterModel { Type = "CustomForm" }, new ReportFilterModel { Type = "ActiveAccessLevelsOnly" }, new ReportFilterModel { Type = "FilterInactiveCardHolders" } }
                })
            }));

            // This is one of the few TypeName "Report" entries that also carries a metadata
            // object, so its Values hold both the generic column and filter lists and an
            // ActiveCardsLastUsedMetadata.
            ItemsCollection.Add(new GenerateReportsItemViewModel(new GenericInfo()
            {
                CommonName = Properties.Resources.Active_Cards_Last_Used_Report,
                TypeName = "Report",
                InFolderKey = Folder.Key,
                Values = JsonConvert.SerializeObject(new ReportModel
                {
                    Description = Properties.Resources.Generates_a_report_displaying_cards_that_have_not_been_used_in_past_number_of_days,
                    ReportType = "People",
                    AssociatedType = "Cards",
                    Columns = new[]
                    {
                            "Person",
                            "DisplayedCardNumber",
                            "EncodedCardNumber",
                            "LastUsedDays",
                            "LastUsed",
                            "LastEvent",
                            "Reader",
                    },
                    Filters = new[] { new ReportFilterModel { Type = "People" }, new ReportFilterModel { Type = "DaysNotUsed" } },
                    ReportItem = new ActiveCardsLastUsedMetadata(),
                    ReportMetadataType = typeof(ActiveCardsLastUsedMetadata)
                })
            }));

            // Four filters and no metadata object. The ExpiresOn and ActiveOn filter types named
            // here also appear as column names in this entry.
            ItemsCollection.Add(new GenerateReportsItemViewModel(new GenericInfo()
            {
                CommonName = Properties.Resources.All_Assigned_Cards_Report,
                TypeName = "Report",
                InFolderKey = Folder.Key,
                Values = JsonConvert.SerializeObject(new ReportModel
                {
                    Description = Properties.Resources.Generates_a_report_listing_all_cardholders_within_the_instance,
                    ReportType = "People",
                    AssociatedType = "Cards",
                    Columns = new[]
                    {
                            "Person",
                            "DisplayedCardNumber",
                            "EncodedCardNumber",
                            "IsDisabled",
                            "BadgeType",
                            "ActiveOn",
                            "ExpiresOn",
                            "ManagerLevel",
                    },
                    Filters = new[] { 
                        new ReportFilterModel { Type = "CurrentOnly" }, 
                        new ReportFilterModel { Type = "CardStatus" }, 
                        new ReportFilterModel { Type = "ExpiresOn" }, 
                        new ReportFilterModel { Type = "ActiveOn" } 
                    }
                })
            }));

            // ReportType is "AccessLevels" (plural) with AssociatedType "People". The two
            // selected-access-level entries below use "AccessLevel" (singular) instead. No Filters
            // are set, so the serialized model carries only whatever default ReportModel gives
            // Filters.
            ItemsCollection.Add(new GenerateReportsItemViewModel(new GenericInfo()
            {
                CommonName = Properties.Resources.All_Cards_by_Access_Level_Report,
                TypeName = "Report",
                InFolderKey = Folder.Key,
                Values = JsonConvert.SerializeObject(new ReportModel
                {
                    Description = Properties.Resources.Generates_a_list_of_access_levels_displaying_which_cardholders_have_access,
                    ReportType = "AccessLevels",
                    AssociatedType = "People",
                    Columns = new[]
                    {
                        "AccessLevel",
                        "Cards",
                        "EncodedCards",
                        "Person",
                        "BadgeType",
                    },
                    ReportItem = new AllCardsByAccessLevelMetadata(),
                    ReportMetadataType = typeof(AllCardsByAccessLevelMetadata)
                })
            }));

            // The filter list pairs ExpiresOn with BadgeType. The ExpiresOnDays column sits beside
            // ExpiresOn in the same way that LastUsedDays sits beside LastUsed in the active-cards
            // entry.
            ItemsCollection.Add(new GenerateReportsItemViewModel(new GenericInfo()
            {
                CommonName = Properties.Resources.All_Cards_Expiring_Report,
                TypeName = "Report",
                InFolderKey = Folder.Key,
                Values = JsonConvert.SerializeObject(new ReportModel
                {
                    Description = Properties.Resources.Generates_a_list_of_all_cards_that_will_expire_before_the_specified_date_time,
                    ReportType = "People",
                    AssociatedType = "Cards",
                    Columns = new[]
                    {
                        "Person",
                        "DisplayedCardNumber",
                        "EncodedCardNumber",
                        "ExpiresOnDays",
                        "ExpiresOn",
                        "BadgeType",
                    },
                    Filters = new[] { new ReportFilterModel { Type = "ExpiresOn" }, new ReportFilterModel { Type = "BadgeType" } },
                    ReportItem = new AllCardsExpiringMetadata(),
                    ReportMetadataType = typeof(AllCardsExpiringMetadata)

                })
            }));

            // nameof yields the plain strings "GivenName" and "Surname", checked at compile time
            // against PersonInfo. Renaming those properties therefore changes these column names,
            // while "Area" stays a literal.
            ItemsCollection.Add(new GenerateReportsItemViewModel(new GenericInfo()
            {
                CommonName = Properties.Resources.Area_Report,
                TypeName = "Report",
                InFolderKey = Folder.Key,
                Values = JsonConvert.SerializeObject(new ReportModel
                {
                    Description = Properties.Resources.Generates_a_report_of_all_people_and_their_known_locations,
                    ReportType = "People",
                    AssociatedType = "None",
                    Columns = new[]
                    {
                        nameof(PersonInfo.GivenName),
                        nameof(PersonInfo.Surname),
                        "Area"
                    },
                    Filters = new[] { new ReportFilterModel { Type = "CustomForm" } },
                    ReportItem = new AreaMetadata(),
                    ReportMetadataType = typeof(AreaMetadata)
                })
            }));

            // ReportType "AuditLogs" with a single DateTime filter. The card-deactivation entry
            // below uses the same ReportType with extra filters.
            ItemsCollection.Add(new GenerateReportsItemViewModel(new GenericInfo()
            {
                CommonName = Properties.Resources.Audit_Logs_Report,
                TypeName = "Report",
                InFolderKey = Folder.Key,
                Values = JsonConvert.SerializeObject(new ReportModel
                {
                    Description = Properties.Resources.Generates_an_audit_log_report_of_user_activity,
                    ReportType = "AuditLogs",
                    AssociatedType = "None",
                    Columns = new[]
                    {
                        "OccurredOn",
                        "Action",
                        "Types",
                        "User",
                        "MessageShort",
                    },
                    Filters = new[]
                    {
                        new ReportFilterModel { Type = "DateTime" },
                    },
                    ReportItem = new AuditLogsMetadata(),
                    ReportMetadataType = typeof(AuditLogsMetadata)
                })
            }));

            // The only filter is CustomForm, the same single filter the area entry uses.
            ItemsCollection.Add(new GenerateReportsItemViewModel(new GenericInfo()
            {
                CommonName = Properties.Resources.Badge_Type_Report,
                TypeName = "Report",
                InFolderKey = Folder.Key,
                Values = JsonConvert.SerializeObject(new ReportModel
                {
                    Description = Properties.Resources.Generates_a_list_of_badge_types_associated_to_card_holders,
                    ReportType = "People",
                    AssociatedType = "Cards",
                    Columns = new[]
                    {
                        "AccessLevels",
                        "BadgeType",
                        "Person",
                        "DisplayedCardNumber",
                        "ActiveOn",
                        "ExpiresOn"
                    },
                    Filters = new[] { new ReportFilterModel { Type = "CustomForm" } },
                    ReportItem = new BadgeTypeMetadata(),
                    ReportMetadataType = typeof(BadgeTypeMetadata)
                })
            }));

            // Although its columns describe cards and people, this template reads ReportType
            // "AuditLogs", like the audit-log entry. It narrows the results with the People,
            // DateTime and CardDeactivation filters.
            ItemsCollection.Add(new GenerateReportsItemViewModel(new GenericInfo()
            {
                CommonName = Properties.Resources.Card_Deactivation_Report,
                TypeName = "Report",
                InFolderKey = Folder.Key,
                Values = JsonConvert.SerializeObject(new ReportModel
                {
                    Description = Properties.Resources.Generates_a_report_showing_all_cards_that_have_been_deactivated_within_a_specified_time_frame,
                    ReportType = "AuditLogs",
                    AssociatedType = "None",
                    Columns = new[]
                    {
                        "Person",
                        "DisplayedCardNumber",
                        "EncodedCardNumber",
                        "ActiveOn",
                        "OccurredOn",
                        "User",
                        "Note",
                        "BadgeType",
                        "AccessLevels",
                    },
                    Filters = new[]
                    {
                        new ReportFilterModel { Type = "People" },
                        new ReportFilterModel { Type = "DateTime" },
                        new ReportFilterModel { Type = "CardDeactivation" },
                    },
                    ReportItem = new CardDeactivationMetadata(),
                    ReportMetadataType = typeof(CardDeactivationMetadata)
                })
            }));

            // This template has its own TypeName, spelled "CardHolderAttendenceReport" as it
            // stands. Its model has only the description and the metadata pair.
            ItemsCollection.Add(new GenerateReportsItemViewModel(new GenericInfo()
            {
                CommonName = Properties.Resources.Cardholder_Attendance_Report,
                TypeName = "CardHolderAttendenceReport",
                InFolderKey = Folder.Key,
                Values = JsonConvert.SerializeObject(new ReportModel
                {
                    Description = Properties.Resources.Generates_a_list_of_cardholders_who_have_been_granted_access_for_a_given_day,
                    ReportItem = new CardholderAttendanceMetadata(),
                    ReportMetadataType = typeof(CardholderAttendanceMetadata)
                })
            }));

            // No metadata object is set. The People and ArrivedAfter filters are all this template
            // serializes besides its columns.
            ItemsCollection.Add(new GenerateReportsItemViewModel(new GenericInfo()
            {
                CommonName = Properties.Resources.Cardholder_Tardiness_Report,
                TypeName = "Report",
                InFolderKey = Folder.Key,
                Values = JsonConvert.SerializeObject(new ReportModel
                {
                    Description = Properties.Resources.Generates_a_list_of_cardholders_who_have_not_been_granted_access_before_a_specified_time,
                    ReportType = "People",
                    AssociatedType = "None",
                    Columns = new[]
                    {
                        "Person",
                        "WorkEmail",
                        "MobilePhone",
                        "ArrivalTime",
                        "ArrivalReader",
                    },
                    Filters = new[] { new ReportFilterModel { Type = "People" }, new ReportFilterModel { Type = "ArrivedAfter" } }
                })
            }));

            // DateType "Week" with DateFilter "All". The columns run from Sunday to Saturday,
            // whereas the work-week summary below runs from Monday to Sunday with a total after
            // each day.
            ItemsCollection.Add(new GenerateReportsItemViewModel(new GenericInfo()
            {
                CommonName = Properties.Resources.Entry_and_Exit_Report,
                TypeName = "Report",
                InFolderKey = Folder.Key,
                Values = JsonConvert.SerializeObject(new ReportModel
                {
                    Description = Properties.Resources.Generates_a_report_showing_entrance_and_exit_times_for_designated_entry_and_exit_readers_for_a_specified_week,
                    ReportType = "People",
                    AssociatedType = "None",
                    DateType = "Week",
                    DateFilter = "All",
                    Columns = new[] { "Person", "Sunday", "Monday", "Tuesday", "Wednesday", "Thursday", "Friday", "Saturday" },
                    Filters = new[] { new ReportFilterModel { Type = "Week" }, new ReportFilterModel { Type = "People" } },
                    ReportItem = new EntryAndExitMetadata(),
                    ReportMetadataType = typeof(EntryAndExitMetadata)
                })
            }));

            // ReportType "Events" with People and DateTime filters; the eight columns are
            // serialized in the order listed.
            ItemsCollection.Add(new GenerateReportsItemViewModel(new GenericInfo()
            {
                CommonName = Properties.Resources.Event_History_Report,
                TypeName = "Report",
                InFolderKey = Folder.Key,
                Values = JsonConvert.SerializeObject(new ReportModel
                {
                    Description = Properties.Resources.Generates_a_report_showing_the_event_history_for_a_specified_time_frame,
                    ReportType = "Events",
                    AssociatedType = "None",
                    Columns = new[]
                    {
                        "Priority",
                        "Acknowledged",
                        "OccurredOn",
                        "MessageShort",
                        "Controller",
                        "Reader",
                        "DisplayedCardNumber",
                        "Person",
                    },
                    Filters = new[] { new ReportFilterModel { Type = "People" }, new ReportFilterModel { Type = "DateTime" } },
                    ReportItem = new EventHistoryMetadata(),
                    ReportMetadataType = typeof(EventHistoryMetadata)
                })
            }));

            // Device summaries such as this one and the output and reader entries set no Filters
            // and no metadata object, only ReportType and columns.
            ItemsCollection.Add(new GenerateReportsItemViewModel(new GenericInfo()
            {
                CommonName = Properties.Resources.Input_Summary_Report,
                TypeName = "Report",
                InFolderKey = Folder.Key,
                Values = JsonConvert.SerializeObject(new ReportModel
                {
                    Description = Properties.Resources.Generates_a_report_showing_all_input_devices_configured_within_the_instance,
                    ReportType = "Inputs",
                    AssociatedType = "None",
                    Columns = new[]
                    {
                        "Input",
                        "SioIndex",
                        "Behaviour",
                        "Debounce",
                        "Downstream",
                        "LatchMode",
                        "EntryDelay",
                        "ExitDelay"
                    }
                })
            }));

            // This has the same shape as the input summary, with ReportType "Outputs" and four
            // columns.
            ItemsCollection.Add(new GenerateReportsItemViewModel(new GenericInfo()
            {
                CommonName = Properties.Resources.Output_Summary_Report,
                TypeName = "Report",
                InFolderKey = Folder.Key,
                Values = JsonConvert.SerializeObject(new ReportModel
                {
                    Description = Properties.Resources.Generates_a_report_showing_all_output_devices_configured_within_the_instance,
                    ReportType = "Outputs",
                    AssociatedType = "None",
                    Columns = new[]
                    {
                        "Output",
                        "SioIndex",
                        "ActivationTime",
                        "Downstream"
                    }
                })
            }));

            // This template has its own TypeName "PeopleReport" and carries only the description
            // and a PeopleMetadata pair.
            ItemsCollection.Add(new GenerateReportsItemViewModel(new GenericInfo()
            {
                CommonName = Properties.Resources.People_Report,
                TypeName = "PeopleReport",
                InFolderKey = Folder.Key,
                Values = JsonConvert.SerializeObject(new ReportModel
                {
                    Description = Properties.Resources.Generates_a_report_showing_all_people_and_their_contact_information_in_the_instance,
                    ReportItem = new PeopleMetadata(),
                    ReportMetadataType = typeof(PeopleMetadata),
                })
            }));
            // ReportType "Readers" with no filters. The column names are serialized exactly as
            // spelled here.
            ItemsCollection.Add(new GenerateReportsItemViewModel(new GenericInfo()
            {
                CommonName = Properties.Resources.Reader_Summary_Report,
                TypeName = "Report",
                InFolderKey = Folder.Key,
                Values = JsonConvert.SerializeObject(new ReportModel
                {
                    Description = Properties.Resources.Generates_a_report_showing_all_reader_devices_configured_within_the_instance,
                    ReportType = "Readers",
                    AssociatedType = "None",
                    Columns = new[]
                    {
                        "Reader",
                        "Downstream",
                        "Controller",
                        "DorveviaReaderType",
                        "DorveviaReaderAccessMethod",
                        "OfflineAccessMethod",
                        "DorveviaAntiPassbackType",
                        "AntiPassbackTimeout"
                    }
                })
            }));

            // This template has its own TypeName. It is built with new ReportModel() instead of an
            // initializer without parentheses, which makes no difference to the result.
            ItemsCollection.Add(new GenerateReportsItemViewModel(new GenericInfo()
            {
                CommonName = Properties.Resources.Time_and_Attendance_Report,
                TypeName = "TimeAttendanceReport",
                InFolderKey = Folder.Key,
                Values = JsonConvert.SerializeObject(new ReportModel()
                {
                    Description = Properties.Resources.Generates_a_report_showing_the_time_each_cardholder_is_present_for_a_range_of_weeks_for_a_designated_entry_and_exit_reader,
                    ReportItem = new TimeAndAttendanceMetadata(),
                    ReportMetadataType = typeof(TimeAndAttendanceMetadata)
                })
            }));

            // This is the first of two entries whose AccessLevel filter has IsRequired set to
            // true. It has no matching key in the OpenReport dictionary.
            ItemsCollection.Add(new GenerateReportsItemViewModel(new GenericInfo()
            {
                CommonName = Properties.Resources.Show_All_People_For_Selected_Access_Level,
                TypeName = "Report",
                InFolderKey = Folder.Key,
                Values = JsonConvert.SerializeObject(new ReportModel
                {
                    Description = Properties.Resources.Generates_a_report_showing_all_people_who_have_a_selected_access_level_along_with_badge_type_and_card_assignments,
                    NoDuplicates = true,
                    ReportType = "AccessLevel",
                    AssociatedType = "People",
                    Columns = new[]
                    {
                        "Person",
                        "BadgeType",
                        "DisplayedCardNumber",
                        "EncodedCardNumber",
                        "ActiveOn",
                        "ExpiresOn",
                    },
                    Filters = new[] { new ReportFilterModel { Type = "AccessLevel", IsRequired = true } },
                })
            }));

            // This template has no entry in the OpenReport dictionary, so picking it opens
            // ReportViewModel.Create(Folder, report.Item) directly instead of a filter screen.
            ItemsCollection.Add(new GenerateReportsItemViewModel(new GenericInfo()
            {
                CommonName = Properties.Resources.Show_All_Readers_For_Selected_Access_Level,
                TypeName = "Report",
                InFolderKey = Folder.Key,
                Values = JsonConvert.SerializeObject(new ReportModel
                {
                    Description = Properties.Resources.Generates_a_report_showing_all_readers_and_schedules_associated_with_a_selected_access_level,
                    NoDuplicates = true,
                    ReportType = "AccessLevel",
                    AssociatedType = "AccessLevelEntries",
                    Columns = new[]
                    {
                        "Reader",
                        "Schedule",
                        "ElevatorAccessLevel"
                    },
                    Filters = new[] { new ReportFilterModel { Type = "AccessLevel", IsRequired = true } },
                })
            }));

            // NoDuplicates is written out as false. DateFilter "Span" and DateType "Day" sit
            // before and after Filters in the initializer, which does not change the serialized
            // values. This template also has no OpenReport dictionary key, so it falls back to
            // ReportViewModel.
            ItemsCollection.Add(new GenerateReportsItemViewModel(new GenericInfo()
            {
                CommonName = Properties.Resources.Visitor_Logbook_Report,
                TypeName = "Report",
                InFolderKey = Folder.Key,
                Values = JsonConvert.SerializeObject(new ReportModel
                {
                    Description = Properties.Resources.Generates_a_report_of_all_Visitors_for_a_date_range,
                    ReportType = "Attendee",
                    AssociatedType = "None",
                    NoDuplicates = false,
                    Columns = new[]
                    {
                        "Attendee",
                        "CheckedIn",
                        "CheckedOut",
                        "Status",
                        "VisitName",
                        "HomeEmail",
                        "WorkEmail",
                        "HomePhone",
                        "WorkPhone",
                        "MobilePhone",
                        "Building",
                        "VisitLocation",
                        "Hosts"
                    },
                    DateFilter = "Span",
                    Filters = new[]
                    {
                        new ReportFilterModel { Type = "DateTime" },
                    },
                    DateType = "Day"
                })
            }));

            // DateType "Week" with DateFilter "Span", unlike the "All" of the entry-and-exit
            // template. The sixteen columns pair each weekday from Monday to Sunday with a daily
            // total and end with one overall Total.
            ItemsCollection.Add(new GenerateReportsItemViewModel(new GenericInfo()
            {
                CommonName = Properties.Resources.Work_Week_Summary_Report,
                TypeName = "Report",
                InFolderKey = Folder.Key,
                Values = JsonConvert.SerializeObject(new ReportModel()
                {
                    Description = Properties.Resources.Generates_a_report_showing_the_In_Out_time_for_all_people_who_have_a_selected_access_level_or_badge_type_at_a_specific_reader,
                    ReportType = "People",
                    AssociatedType = "None",
                    DateType = "Week",
                    DateFilter = "Span",
                    Columns = new[]
                    {
                        "Person",
                        "Monday",
                        "MondayTotal",
                        "Tuesday",
                        "TuesdayTotal",
                        "Wednesday",
                        "WednesdayTotal",
                        "Thursday",
                        "ThursdayTotal",
                        "Friday",
                        "FridayTotal",
                        "Saturday",
                        "SaturdayTotal",
                        "Sunday",
                        "SundayTotal",
                        "Total"
                    },
                    Filters = new[]
                    {
                        new ReportFilterModel { Type = "Week" },
                        new ReportFilterModel { Type = "People" },
                        new ReportFilterModel { Type = "InAndOut" },
                    },
                    ReportItem = new WorkWeekSummaryMetadata(),
                    ReportMetadataType = typeof(WorkWeekSummaryMetadata)
                }
                )
            }));

            // AssociatedType is "Week" here, where the other People reports use "None" or "Cards".
            // The TimeAdjustment filter goes with the ClockIn, ClockOut and UnpaidLunch columns.
            ItemsCollection.Add(new GenerateReportsItemViewModel(new GenericInfo()
            {
                CommonName = Properties.Resources.Advanced_work_week_report,
                TypeName = "Report",
                InFolderKey = Folder.Key,
                Values = JsonConvert.SerializeObject(new ReportModel()
                {
                    Description = Properties.Resources.Generates_a_report_showing_showing_the_in_out_times_for_selected_people_with_adjusted_in_and_out_times_lunch_hours_and_daily_totals,
                    ReportType = "People",
                    AssociatedType = "Week",
                    DateType = "Week",
                    DateFilter = "Span",
                    Columns = new[]
                    {
                        "Person",
                        "Date",
                        "In",
                        "ClockIn",
                        "Out",
                        "ClockOut",
                        "UnpaidLunch",
                        "Total"
                    },
                    Filters = new[]
                    {
                        new ReportFilterModel { Type = "Week" },
                        new ReportFilterModel { Type = "People" },
                        new ReportFilterModel { Type = "TimeAdjustment" },
                    },
                    ReportItem = new WorkWeekMetadata(),
                    ReportMetadataType = typeof(WorkWeekMetadata)
                }
                )
            }));

            // The model holds only a description under its own TypeName, with no metadata object.
            // OpenReport passes this template the shared LocalMetadata.
            ItemsCollection.Add(new GenerateReportsItemViewModel(new GenericInfo()
            {
                CommonName = Properties.Resources.Contact_Tracing_Report,
                TypeName = "ContactTracingReport",
                InFolderKey = Folder.Key,
                Values = JsonConvert.SerializeObject(new ReportModel
                {
                    Description = Properties.Resources.Contact_Tracing_Report_Description
                })
            }));

            // This is the only template that OpenReport opens through a non-filter view model,
            // passing report.Item and two nulls instead of the person and metadata.
            ItemsCollection.Add(new GenerateReportsItemViewModel(new GenericInfo()
            {
                CommonName = Properties.Resources.DorveviaReader_Modes_Report,
                TypeName = "ReaderModesReport",
                InFolderKey = Folder.Key,
                Values = JsonConvert.SerializeObject(new ReportModel
                {
                    Description = Properties.Resources.DorveviaReader_Modes_Report_Description
                })
            }));
            // This is a description-only model under its own TypeName. OpenReport gives it the
            // shared LocalMetadata.
            ItemsCollection.Add(new GenerateReportsItemViewModel(new GenericInfo()
            {
                CommonName = Properties.Resources.Access_Rights_for_Reader_Report,
                TypeName = "AccessRightsReaderReport",
                InFolderKey = Folder.Key,
                Values = JsonConvert.SerializeObject(new ReportModel
                {
                    Description = Properties.Resources.Generates_a_report_of_all_available_access_for_a_specified_reader
                })
            }));

            // ReportType "Users" grouped by "Group". The first column name contains a slash,
            // "Instance/Folder", and is serialized as written.
            ItemsCollection.Add(new GenerateReportsItemViewModel(new GenericInfo()
            {
                CommonName = Properties.Resources.All_Users_By_Group_Report,
                TypeName = "Report",
                InFolderKey = Folder.Key,
                Values = JsonConvert.SerializeObject(new ReportModel
                {
                    Description = Properties.Resources.All_Users_By_Group_Report_Description,
                    ReportType = "Users",
                    AssociatedType = "Group",
                    Columns = new[]
                    {
                        "Instance/Folder",
                        "Person",
                        "Username",
                        "Group",
                        "LastLogin",
                        "Disabled",
                        "LastPasswordChange",
                        "TwoFactorAuthentication",
                        "Tags"
                    },
                    ReportItem = new AllUsersByGroupMetadata(),
                    ReportMetadataType = typeof(AllUsersByGroupMetadata)
                })
            }));
            // All items were added synchronously above, so a completed task is returned.
            return Task.CompletedTask;
        }

        /// <summary>
        /// Sends the request without building anything here. ReportViewModel.Create(Folder, null,
        /// true, null) runs only when a receiver of the ShowDocumentRequest invokes the factory.
        /// Key is left null, as in OpenReport.
        /// </summary>
        public void AddReport() =>
            Messenger.Default.Send(new ShowDocumentRequest { Key = null, ViewModelFactory = async () => await ReportViewModel.Create(Folder, null, true, null) });

        /// <summary>
        /// Opens the chosen template's filter screen as a new document with new filter settings;
        /// the signed-in user's person (none when the user has no person) is the first recipient
        /// when the report is scheduled. Templates without a filter screen of their own open as a
        /// report of the template, as the visits list opens its log book.
        /// </summary>
        public async Task OpenReport(GenerateReportsItemViewModel report)
        {
            // A null selection returns before any server call, so no person lookup and no document
            // request happen.
            if (report == null)
                return;
            // This stays null when the lookup fails. Every factory below except the reader-modes
            // one then receives null as its person.
            PersonInfo person = null;
            // Any exception from the lookup, whatever its cause, is swallowed here. A failed call
            // and a user with no linked person end the same way: person is null and the report
            // still opens.
            try { person = await GlobalContext.Client.GetPersonByUserAsync(GlobalContext.CurrentUser); }
            catch (Exception) { /* no person linked to the user */ }
            // One LocalMetadata is made per call and captured by several factories. Only the
            // factory picked for this call runs, so each opened filter screen that takes it gets a
            // fresh instance.
            var local = new LocalMetadata();
            // The values are lambdas, so only the picked template's Create runs, and only when the
            // receiver of the request calls the factory. The indexer initializer sets keys one by
            // one, so two resource strings with equal text would not throw; the later entry would
            // replace the earlier one. Templates whose names are missing from these keys,
            // currently the visitor logbook and readers-for-access-level entries, take the
            // fallback below.
            var filters = new Dictionary<string, Func<Task<PanelViewModel>>>
            {
                [Properties.Resources.Access_Request_Report] = async () => await AccessRequestReportFilterViewModel.Create(Folder, person, new AccessRequestMetadata()),
                [Properties.Resources.Access_Rights_for_Person_Report] = async () => await AccessRightsPeopleReportFilterViewModel.Create(Folder, person, local),
                [Properties.Resources.Active_Cards_Last_Used_Report] = async () => await ActiveCardsLastUsedReportFilterViewModel.Create(Folder, person, new ActiveCardsLastUsedMetadata()),
                [Properties.Resources.All_Assigned_Cards_Report] = async () => await AssignedCardsReportFilterViewModel.Create(Folder, person, local),
                [Properties.Resources.All_Cards_by_Access_Level_Report] = async () => await AllCardsAccessLevelFilterViewModel.Create(Folder, person, new AllCardsByAccessLevelMetadata()),
                [Properties.Resources.All_Cards_Expiring_Report] = async () => await AllCardsExpiringReportFilterViewModel.Create(Folder, person, new AllCardsExpiringMetadata()),
                [Properties.Resources.Area_Report] = async () => await AreaReportFilterViewModel.Create(Folder, person, local),
                [Properties.Resources.Audit_Logs_Report] = async () => await AuditLogsReportFilterViewModel.Create(Folder, person, new AuditLogsMetadata()),
                [Properties.Resources.Badge_Type_Report] = async () => await BadgeTypeReportFilterViewModel.Create(Folder, person, new BadgeTypeMetadata()),
                [Properties.Resources.Card_Deactivation_Report] = async () => await CardDeactivationReportFilterViewModel.Create(Folder, person, new CardDeactivationMetadata()),
                [Properties.Resources.Cardholder_Attendance_Report] = async () => await CardholderAttendanceReportFilterViewModel.Create(Folder, person, new CardholderAttendanceMetadata()),
                [Properties.Resources.Cardholder_Tardiness_Report] = async () => await CardholderTardinessReportFilterViewModel.Create(Folder, person, local),
                [Properties.Resources.Entry_and_Exit_Report] = async () => await EntryExitReportFilterViewModel.Create(Folder, person, new EntryAndExitMetadata()),
                [Properties.Resources.Event_History_Report] = async () => await EventHistoryReportFilterViewModel.Create(Folder, person, new EventHistoryMetadata()),
                [Properties.Resources.Input_Summary_Report] = async () => await InputReportFilterViewModel.Create(Folder, person, local),
                [Properties.Resources.Output_Summary_Report] = async () => await OutputReportFilterViewModel.Create(Folder, person, local),
                [Properties.Resources.People_Report] = async () => await PeopleReportFilterViewModel.Create(Folder, person, new PeopleMetadata()),
                [Properties.Resources.Reader_Summary_Report] = async () => await ReaderReportFilterViewModel.Create(Folder, person, local),
                [Properties.Resources.Time_and_Attendance_Report] = async () => await TimeAttendenceReportFilterViewModel.Create(Folder, person, new TimeAndAttendanceMetadata()),
                [Properties.Resources.Show_All_People_For_Selected_Access_Level] = async () => await AllPeopleAccessLevelFilterViewModel.Create(Folder, person, local),
                [Properties.Resources.Work_Week_Summary_Report] = async () => await WorkWeekSummaryReportFilterViewModel.Create(Folder, person, new WorkWeekSummaryMetadata()),
                [Properties.Resources.Advanced_work_week_report] = async () => await WorkWeekReportFilterViewModel.Create(Folder, person, new WorkWeekMetadata()),
                [Properties.Resources.Contact_Tracing_Report] = async () => await ContactTracingReportFilterViewModel.Create(Folder, person, local),
                [Properties.Resources.DorveviaReader_Modes_Report] = async () => await ReaderModesReportViewModel.Create(Folder, report.Item, null, null),
                [Properties.Resources.Access_Rights_for_Reader_Report] = async () => await AccessRightsReadersReportFilterViewModel.Create(Folder, person, local),
                [Properties.Resources.All_Users_By_Group_Report] = async () => await AllUsersGroupFilterViewModel.Create(Folder, person, new AllUsersByGroupMetadata()),
            };
            // TryGetValue compares report.CommonName with the resource-string keys using the
            // default ordinal, case-sensitive string comparison. For example, a CommonName of
            // Properties.Resources.Area_Report selects AreaReportFilterViewModel.Create. A name
            // with no key sends a factory for ReportViewModel.Create(Folder, report.Item) instead.
            Messenger.Default.Send(new ShowDocumentRequest
            {
                Key = null,
                ViewModelFactory = filters.TryGetValue(report.CommonName, out var create) ? create : async () => await ReportViewModel.Create(Folder, report.Item)
            });
        }
    }
}
