/*
 * Builds the catalogue of report types a user can add to a folder, as a view model shown either in
 * its own modal window or as a document. ShowDialog and Create both make a DevExpress POCO proxy
 * and set Folder. ShowDialog also builds, owns and opens an AddReportView. Create instead sets
 * caption, icon and TargetName and never creates a window. Initialize then fills ItemsCollection
 * with report entries and Tasks with one scheduled task, each stamped with the folder key.
 * AddReport asks, by message, for a report editor to open.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Core;
using Lanmerel.Keep.JobRunner.Jobs;
using Lanmerel.Keep.WebApi.Model;
using Newtonsoft.Json;
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows;
using Lanmerel.Keep.Windows.Properties;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// Report entries go into the inherited ItemsCollection. The scheduled-task entry goes into the
    /// separate Tasks collection, so the two can be bound to different parts of the view.
    /// </summary>
    public class AddReportViewModel : ListViewModel<GenerateReportsItemViewModel>
    {
        #region #constructors
        /// <summary>
        /// Public and parameterless because both factories pass new AddReportViewModel() to
        /// ViewModelSource.Create; every other value is set through properties after construction.
        /// </summary>
        public AddReportViewModel()
        { }
        #endregion

        #region Properties
        /// <summary>
        /// Set only by ShowDialog, which also makes this instance its DataContext; Close relies on
        /// it to dismiss that window.
        /// </summary>
        public AddReportView AddReportView { get; set; }
        
        /// <summary>
        /// Virtual so the POCO proxy built by ViewModelSource.Create raises change notification
        /// when the collection instance is replaced. Adding items is reported by
        /// ObservableCollection itself.
        /// </summary>
        public virtual ObservableCollection<GenerateReportsItemViewModel> Tasks { get; set; } = new ObservableCollection<GenerateReportsItemViewModel>();
        #endregion

        #region Methods
        /// <summary>
        /// The returned task is already complete and carries the view model, so callers can await
        /// it without any asynchronous work happening here.
        /// </summary>
        public static Task<AddReportViewModel> ShowDialog(FolderInfo folder)
        {
            // ViewModelSource.Create returns a runtime-generated subclass, not a plain
            // AddReportViewModel, which is what gives the virtual properties their notifications.
            var viewModel = ViewModelSource.Create(() => new AddReportViewModel());
            {
                // Folder must be set before the view loads, because Initialize reads Folder.Key
                // for every entry.
                viewModel.Folder = folder;

                //create view...
                viewModel.AddReportView = new AddReportView
                {
                    Owner = GlobalContext.MainView,
                    Title = Resources.New_Report
                };

                //...connect view to us...
                viewModel.AddReportView.DataContext = viewModel;

                //...and bring it up
                viewModel.AddReportView.ShowDialog();
            }

            // Reached only after the view's ShowDialog call returns, so the caller gets the view
            // model once the window has been dealt with.
            return Task.FromResult(viewModel);
        }

        /// <summary>
        /// Document-hosted counterpart of ShowDialog: no window is created and AddReportView is
        /// left unset. The returned task is already complete.
        /// </summary>
        public static Task<AddReportViewModel> Create(FolderInfo folder)
        {
            var viewModel = ViewModelSource.Create(() => new AddReportViewModel());
            {
                // Caption and CaptionImage are what the hosting document shows in its header.
                viewModel.Caption = Resources.Generate_Reports;
                viewModel.CaptionImage = DXImageHelper.GetImageSource("/Images/Reports/GroupHeader_16x16.png");
                // Same precondition as in ShowDialog: Initialize dereferences Folder, so a null
                // folder would throw at the first entry.
                viewModel.Folder = folder;
                // Routes the document to the inherited DocumentHostKey target.
                viewModel.TargetName = DocumentHostKey;
            }

            return Task.FromResult(viewModel);
        }

        /// <summary>
        /// Builds every entry synchronously from fixed data; nothing is fetched. Each entry wraps a
        /// GenericInfo. CommonName and the Description inside Values come from Resources and follow
        /// the UI language. TypeName is a fixed literal that stays the same across languages.
        /// InFolderKey ties the entry to the current folder. Values is a JSON string of a
        /// ReportModel. Entries appear in the order they are added here.
        /// </summary>
        protected override Task Initialize()
        {
            // An entry that sets ReportItem and ReportMetadataType serializes a default metadata
            // object together with its Type into Values. Description-only entries, such as the
            // Access Rights for Person entry below, leave both unset, so their JSON carries only
            // defaults for them.
            ItemsCollection.Add(new GenerateReportsItemViewModel(new GenericInfo
            {
                CommonName = Resources.Access_Request_Report,
                TypeName = "AccessRequestReport",
                InFolderKey = Folder.Key,
                Values = JsonConvert.SerializeObject(new ReportModel
                {
                    Description = Resources.Generates_a_report_for_access_events_that_have_occurred_for_specified_readers_within_a_specified_time_frame,
                    ReportItem = new AccessRequestMetadata(),
                    ReportMetadataType = typeof(AccessRequestMetadata)
                })
            }));

            // Like every entry without ReportItem, this one serializes only a description.
            ItemsCollection.Add(new GenerateReportsItemViewModel(new GenericInfo
            {
                CommonName = Resources.Access_Rights_for_Person_Report,
                TypeName = "AccessRightsPeople",
                InFolderKey = Folder.Key,
                Values = JsonConvert.SerializeObject(new ReportModel
                {
                    Description = Resources.Generates_a_report_of_all_available_access_for_a_specified_person,
                }),
            }));
            
            ItemsCollection.Add(new GenerateReportsItemViewModel(new GenericInfo
            {
                CommonName = Resources.Active_Cards_Last_Used_Report,
                TypeName = "ActiveCardsLastUsedReport",
                InFolderKey = Folder.Key,
                Values = JsonConvert.SerializeObject(new ReportModel
                {
                    Description = Resources.Generates_a_report_displaying_cards_that_have_not_been_used_in_past_number_of_days,
                    ReportItem = new ActiveCardsLastUsedMetadata(),
                    ReportMetadataType = typeof(ActiveCardsLastUsedMetadata)
                })
            }));

            ItemsCollection.Add(new GenerateReportsItemViewModel(new GenericInfo
            {
                CommonName = Resources.All_Assigned_Cards_Report,
                TypeName = "AssignedCards",
                InFolderKey = Folder.Key,
                Values = JsonConvert.SerializeObject(new ReportModel
                {
                    Description = Resources.Generates_a_report_listing_all_cardholders_within_the_instance,
                }),
            }));

            ItemsCollection.Add(new GenerateReportsItemViewModel(new GenericInfo
            {
                CommonName = Resources.All_Cards_by_Access_Level_Report,
                TypeName = "AllCardsForAccessLevel",
                InFolderKey = Folder.Key,
                Values = JsonConvert.SerializeObject(new ReportModel
                {
                    Description = Resources.Generates_a_list_of_access_levels_displaying_which_cardholders_have_access,
                    ReportItem = new AllCardsByAccessLevelMetadata(),
                    ReportMetadataType = typeof(AllCardsByAccessLevelMetadata)
                })
            }));

            ItemsCollection.Add(new GenerateReportsItemViewModel(new GenericInfo
            {
                CommonName = Resources.All_Cards_Expiring_Report,
                TypeName = "AllCardsExpiringReport",
                InFolderKey = Folder.Key,
                Values = JsonConvert.SerializeObject(new ReportModel
                {
                    Description = Resources.Generates_a_list_of_all_cards_that_will_expire_before_the_specified_date_time,
                    ReportItem = new AllCardsExpiringMetadata(),
                    ReportMetadataType = typeof(AllCardsExpiringMetadata)
                })
            }));

            ItemsCollection.Add(new GenerateReportsItemViewModel(new GenericInfo
            {
                CommonName = Resources.Area_Report,
                TypeName = "AreaReport",
                InFolderKey = Folder.Key,
                Values = JsonConvert.SerializeObject(new ReportModel
                {
                    Description = Resources.Generates_a_report_of_all_people_and_their_known_locations,
                }),
            }));

            ItemsCollection.Add(new GenerateReportsItemViewModel(new GenericInfo
            {
                CommonName = Resources.Audit_Logs_Report,
                TypeName = "AuditLogsReport",
                InFolderKey = Folder.Key,
                Values = JsonConvert.SerializeObject(new ReportModel
                {
                    Description = Resources.Generates_an_audit_log_report_of_user_activity,
                }),
            }));

            ItemsCollection.Add(new GenerateReportsItemViewModel(new GenericInfo
            {
                CommonName = Resources.Badge_Type_Report,
                TypeName = "BadgeTypeReport",
                InFolderKey = Folder.Key,
                Values = JsonConvert.SerializeObject(new ReportModel
                {
                    Description = Resources.Generates_a_list_of_badge_types_associated_to_card_holders,
                    ReportItem = new BadgeTypeMetadata(),
                    ReportMetadataType = typeof(BadgeTypeMetadata)
                })
            }));

            // Same CardDeactivationMetadata as the unused-cards task added to Tasks at the end,
            // but with a different TypeName, so the two are told apart by that string.
            ItemsCollection.Add(new GenerateReportsItemViewModel(new GenericInfo
            {
                CommonName = Resources.Card_Deactivation_Report,
                TypeName = "CardDeactivationReport",
                InFolderKey = Folder.Key,
                Values = JsonConvert.SerializeObject(new ReportModel
                {
                    Description = Resources.Generates_a_report_showing_all_cards_that_have_been_deactivated_within_a_specified_time_frame,
                    ReportItem = new CardDeactivationMetadata(),
                    ReportMetadataType = typeof(CardDeactivationMetadata)
                })
            }));

            ItemsCollection.Add(new GenerateReportsItemViewModel(new GenericInfo
            {
                CommonName = Resources.Cardholder_Attendance_Report,
                TypeName = "CardholderAttendanceReport",
                InFolderKey = Folder.Key,
                Values = JsonConvert.SerializeObject(new ReportModel
                {
                    Description = Resources.Generates_a_list_of_cardholders_who_have_been_granted_access_for_a_given_day,
                    ReportItem = new CardholderAttendanceMetadata(),
                    ReportMetadataType = typeof(CardholderAttendanceMetadata)
                })
            }));

            ItemsCollection.Add(new GenerateReportsItemViewModel(new GenericInfo
            {
                CommonName = Resources.Cardholder_Tardiness_Report,
                TypeName = "CardholderTardinessReport",
                InFolderKey = Folder.Key,
                Values = JsonConvert.SerializeObject(new ReportModel
                {
                    Description = Resources.Generates_a_list_of_cardholders_who_have_not_been_granted_access_before_a_specified_time,
                }),
            }));

            ItemsCollection.Add(new GenerateReportsItemViewModel(new GenericInfo
            {
                CommonName = Resources.Entry_and_Exit_Report,
                TypeName = "EntryExitReport",
                InFolderKey = Folder.Key,
                Values = JsonConvert.SerializeObject(new ReportModel
                {
                    Description = Resources.Generates_a_report_showing_entrance_and_exit_times_for_designated_entry_and_exit_readers_for_a_specified_week,
                    ReportItem = new EntryAndExitMetadata(),
                    ReportMetadataType = typeof(EntryAndExitMetadata)
                })
            }));

            ItemsCollection.Add(new GenerateReportsItemViewModel(new GenericInfo
            {
                CommonName = Resources.Event_History_Report,
                TypeName = "EventReport",
                InFolderKey = Folder.Key,
                Values = JsonConvert.SerializeObject(new ReportModel
                {
                    Description = Resources.Generates_a_report_showing_the_event_history_for_a_specified_time_frame,
                    ReportItem = new EventHistoryMetadata(),
                    ReportMetadataType = typeof(EventHistoryMetadata)
                })
            }));

            ItemsCollection.Add(new GenerateReportsItemViewModel(new GenericInfo
            {
                CommonName = Resources.Input_Summary_Report,
                TypeName = "InputReport",
                InFolderKey = Folder.Key,
                Values = JsonConvert.SerializeObject(new ReportModel
                {
                    Description = Resources.Generates_a_report_showing_all_input_devices_configured_within_the_instance,
                }),
            }));

            ItemsCollection.Add(new GenerateReportsItemViewModel(new GenericInfo
            {
                CommonName = Resources.Output_Summary_Report,
                TypeName = "OutputReport",
                InFolderKey = Folder.Key,
                Values = JsonConvert.SerializeObject(new ReportModel
                {
                    Description = Resources.Generates_a_report_showing_all_output_devices_configured_within_the_instance,
                }),
            }));

            // PeopleMetadata is separate from the description-only Access Rights for Person entry,
            // even though both concern people.
            ItemsCollection.Add(new GenerateReportsItemViewModel(new GenericInfo
            {
                CommonName = Resources.People_Report,
                TypeName = "PeopleReport",
                InFolderKey = Folder.Key,
                Values = JsonConvert.SerializeObject(new ReportModel
                {
                    Description = Resources.Generates_a_report_showing_all_people_and_their_contact_information_in_the_instance,
                    ReportItem = new PeopleMetadata(),
                    ReportMetadataType = typeof(PeopleMetadata)
                })
            }));

            ItemsCollection.Add(new GenerateReportsItemViewModel(new GenericInfo
            {
                CommonName = Resources.Reader_Summary_Report,
                TypeName = "ReaderReport",
                InFolderKey = Folder.Key,
                Values = JsonConvert.SerializeObject(new ReportModel
                {
                    Description = Resources.Generates_a_report_showing_all_reader_devices_configured_within_the_instance,
                }),
            }));

            ItemsCollection.Add(new GenerateReportsItemViewModel(new GenericInfo
            {
                CommonName = Resources.Time_and_Attendance_Report,
                TypeName = "TimeAttendanceReport",
                InFolderKey = Folder.Key,
                Values = JsonConvert.SerializeObject(new ReportModel
                {
                    Description = Resources.Generates_a_report_showing_the_time_each_cardholder_is_present_for_a_range_of_weeks_for_a_designated_entry_and_exit_reader,
                    ReportItem = new TimeAndAttendanceMetadata(),
                    ReportMetadataType = typeof(TimeAndAttendanceMetadata)
                })
            }));

            // The TypeName differs from CommonName's resource key; the literal, not the resource
            // name, is what the entry carries.
            ItemsCollection.Add(new GenerateReportsItemViewModel(new GenericInfo
            {
                CommonName = Resources.Show_All_People_For_Selected_Access_Level,
                TypeName = "PeopleForAccessLevel",
                InFolderKey = Folder.Key,
                Values = JsonConvert.SerializeObject(new ReportModel
                {
                    Description = Resources.Generates_a_report_showing_all_people_who_have_a_selected_access_level_along_with_badge_type_and_card_assignments,
                })
            }));

            ItemsCollection.Add(new GenerateReportsItemViewModel(new GenericInfo
            {
                CommonName = Resources.Work_Week_Summary_Report,
                TypeName = "WorkWeekSummaryReport",
                InFolderKey = Folder.Key,
                Values = JsonConvert.SerializeObject(new ReportModel
                {
                    Description = Resources.Generates_a_report_showing_the_In_Out_time_for_all_people_who_have_a_selected_access_level_or_badge_type_at_a_specific_reader,
                    ReportItem = new WorkWeekSummaryMetadata(),
                    ReportMetadataType = typeof(WorkWeekSummaryMetadata)
                })
            }));

            ItemsCollection.Add(new GenerateReportsItemViewModel(new GenericInfo
            {
                CommonName = Resources.Advanced_work_week_report,
                TypeName = "WorkWeekReport",
                InFolderKey = Folder.Key,
                Values = JsonConvert.SerializeObject(new ReportModel
                {
                    Description = Resources.Generates_a_report_showing_showing_the_in_out_times_for_selected_people_with_adjusted_in_and_out_times_lunch_hours_and_daily_totals,
                    ReportItem = new WorkWeekMetadata(),
                    ReportMetadataType = typeof(WorkWeekMetadata)
                })
            }));

            ItemsCollection.Add(new GenerateReportsItemViewModel(new GenericInfo
            {
                CommonName = Resources.Contact_Tracing_Report,
                TypeName = "ContactTracingReport",
                InFolderKey = Folder.Key,
                Values = JsonConvert.SerializeObject(new ReportModel
                {
                    Description = Resources.Contact_Tracing_Report_Description,
                })
            }));
            
            ItemsCollection.Add(new GenerateReportsItemViewModel(new GenericInfo
            {
                CommonName = Resources.DorveviaReader_Modes_Report,
                TypeName = "ReaderModesReport",
                InFolderKey = Folder.Key,
                Values = JsonConvert.SerializeObject(new ReportModel
                {
                    Description = Resources.DorveviaReader_Modes_Report_Description,
                })
            }));

            ItemsCollection.Add(new GenerateReportsItemViewModel(new GenericInfo
            {
                CommonName = Resources.Access_Rights_for_Reader_Report,
                TypeName = "AccessRightsReaderReport",
                InFolderKey = Folder.Key,
                Values = JsonConvert.SerializeObject(new ReportModel
                {
                    Description = Resources.Generates_a_report_of_all_available_access_for_a_specified_reader,
                })
            }));

            ItemsCollection.Add(new GenerateReportsItemViewModel(new GenericInfo
            {
                CommonName = Resources.All_Users_By_Group_Report,
                TypeName = "AllUsersByGroupReport",
                InFolderKey = Folder.Key,
                Values = JsonConvert.SerializeObject(new ReportModel
                {
                    Description = Resources.All_Users_By_Group_Report_Description,
                    ReportItem = new AllUsersByGroupMetadata(),
                    ReportMetadataType = typeof(AllUsersByGroupMetadata)
                })
            }));

            // Conditions are checked left to right and stop at the first false one. The pattern
            // match runs only when IsVarInstance() is true, and binds i only when Folder is an
            // InstanceInfo. For example, a VAR session with a plain folder, or with a shared
            // instance, gets no license entry.
            if (GlobalContext.IsVarInstance() && Folder is InstanceInfo i && !i.IsSharedInstance())
            {
                // Added last, so when it appears it follows All Users By Group.
                ItemsCollection.Add(new GenerateReportsItemViewModel(new GenericInfo
                {
                    CommonName = Resources.VAR_License_Report,
                    TypeName = "VARLicenseReport",
                    InFolderKey = Folder.Key,
                    Values = JsonConvert.SerializeObject(new ReportModel
                    {
                        Description = Resources.Generates_a_report_of_license_and_object_count_of_instances_within_a_VAR,
                    })
                }));
            }

            // The only entry in Tasks. It reuses CardDeactivationMetadata and is keyed to the same
            // folder as the reports.
            Tasks.Add(new GenerateReportsItemViewModel(new GenericInfo
            {
                CommonName = Resources.Deactivate_Unused_Cards,
                TypeName = "UnusedCardsTask",
                InFolderKey = Folder.Key,
                Values = JsonConvert.SerializeObject(new ReportModel
                {
                    Description = Resources.Scheduled_Task_To_Deactivate_stale_Cards,
                    ReportItem = new CardDeactivationMetadata(),
                    ReportMetadataType = typeof(CardDeactivationMetadata)
                })
            }));

            // All work above is synchronous, so a completed task satisfies the async Initialize
            // contract.
            return Task.CompletedTask;
        }

        /// <summary>
        /// Does not create the editor itself. It sends a request through the DevExpress messenger,
        /// and only recipients registered for ShowDocumentRequest act on it.
        /// </summary>
        public void AddReport()
        {
            // Key is null, and the factory delays ReportViewModel.Create until a recipient calls
            // it. Folder is read at that moment, not when the message is sent.
            Messenger.Default.Send(new ShowDocumentRequest
            {
                Key = null,
                ViewModelFactory = async () => await ReportViewModel.Create(Folder, null, true, null)
            });
        }

        /// <summary>
        /// Overrides the base close to dismiss the window that ShowDialog built and stored in
        /// AddReportView.
        /// </summary>
        public override void Close()
        {
            AddReportView.Close();
        }

        #endregion
    }
}
