namespace Lanmerel.Keep.Windows.Properties {
    using System;
    
    
    public partial class Resources {
        
        /// <summary>
        ///   Looks up a localized string similar to in.
        /// </summary>
        public static string _in {
            get {
                return ResourceManager.GetString("_in", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to A created visitor must have a valid email address.
        /// </summary>
        public static string A_created_visitor_must_have_a_valid_email_address {
            get {
                return ResourceManager.GetString("A_created_visitor_must_have_a_valid_email_address", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to A holiday must be less than 127 days.
        /// </summary>
        public static string A_holiday_must_be_less_than_127_days {
            get {
                return ResourceManager.GetString("A_holiday_must_be_less_than_127_days", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Access.
        /// </summary>
        public static string Access {
            get {
                return ResourceManager.GetString("Access", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Access Configuration.
        /// </summary>
        public static string Access_Configuration {
            get {
                return ResourceManager.GetString("Access_Configuration", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Access Control.
        /// </summary>
        public static string Access_Control {
            get {
                return ResourceManager.GetString("Access_Control", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Access Level.
        /// </summary>
        public static string Access_Level {
            get {
                return ResourceManager.GetString("Access_Level", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Access Level Entries.
        /// </summary>
        public static string Access_Level_Entries {
            get {
                return ResourceManager.GetString("Access_Level_Entries", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Access level entries must not contain duplicate readers.
        /// </summary>
        public static string Access_level_entries_must_not_contain_duplicate_readers {
            get {
                return ResourceManager.GetString("Access_level_entries_must_not_contain_duplicate_readers", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Access Level Filter.
        /// </summary>
        public static string Access_Level_Filter {
            get {
                return ResourceManager.GetString("Access_Level_Filter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Access Levels.
        /// </summary>
        public static string Access_Levels {
            get {
                return ResourceManager.GetString("Access_Levels", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Access Levels for.
        /// </summary>
        public static string Access_Levels_for {
            get {
                return ResourceManager.GetString("Access_Levels_for", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Access Mode.
        /// </summary>
        public static string Access_Mode {
            get {
                return ResourceManager.GetString("Access_Mode", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Access Request Report.
        /// </summary>
        public static string Access_Request_Report {
            get {
                return ResourceManager.GetString("Access_Request_Report", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Access Rights.
        /// </summary>
        public static string Access_Rights {
            get {
                return ResourceManager.GetString("Access_Rights", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Access Rights for Person Report.
        /// </summary>
        public static string Access_Rights_for_Person_Report {
            get {
                return ResourceManager.GetString("Access_Rights_for_Person_Report", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Access Rights for Reader Report.
        /// </summary>
        public static string Access_Rights_for_Reader_Report {
            get {
                return ResourceManager.GetString("Access_Rights_for_Reader_Report", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Access Rights List Report.
        /// </summary>
        public static string Access_Rights_List_Report {
            get {
                return ResourceManager.GetString("Access_Rights_List_Report", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Access Settings.
        /// </summary>
        public static string Access_Settings {
            get {
                return ResourceManager.GetString("Access_Settings", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to AccessXpert End User License Agreement.
        /// </summary>
        public static string AccessXpert_End_User_License_Agreement {
            get {
                return ResourceManager.GetString("AccessXpert_End_User_License_Agreement", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Acknowledged.
        /// </summary>
        public static string Acknowledged {
            get {
                return ResourceManager.GetString("Acknowledged", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Action.
        /// </summary>
        public static string Action {
            get {
                return ResourceManager.GetString("Action", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Activation Time.
        /// </summary>
        public static string Activation_Time {
            get {
                return ResourceManager.GetString("Activation_Time", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Active.
        /// </summary>
        public static string Active {
            get {
                return ResourceManager.GetString("Active", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Active Cards Last Used Report.
        /// </summary>
        public static string Active_Cards_Last_Used_Report {
            get {
                return ResourceManager.GetString("Active_Cards_Last_Used_Report", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Active On.
        /// </summary>
        public static string Active_On {
            get {
                return ResourceManager.GetString("Active_On", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Active Ports.
        /// </summary>
        public static string Active_Ports {
            get {
                return ResourceManager.GetString("Active_Ports", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Active state.
        /// </summary>
        public static string Active_state {
            get {
                return ResourceManager.GetString("Active_state", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Activity Log.
        /// </summary>
        public static string Activity_Log {
            get {
                return ResourceManager.GetString("Activity_Log", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Add.
        /// </summary>
        public static string Add {
            get {
                return ResourceManager.GetString("Add", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Add Data Retention Days.
        /// </summary>
        public static string Add_Data_Retention_Days {
            get {
                return ResourceManager.GetString("Add_Data_Retention_Days", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Add Folder.
        /// </summary>
        public static string Add_Folder {
            get {
                return ResourceManager.GetString("Add_Folder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Add Istar Peripherals Error.
        /// </summary>
        public static string Add_Istar_Peripherals_Error {
            get {
                return ResourceManager.GetString("Add_Istar_Peripherals_Error", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Add Note to Card.
        /// </summary>
        public static string Add_Note_to_Card {
            get {
                return ResourceManager.GetString("Add_Note_to_Card", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Add Secure Pin.
        /// </summary>
        public static string Add_Secure_Pin {
            get {
                return ResourceManager.GetString("Add_Secure_Pin", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Address.
        /// </summary>
        public static string Address {
            get {
                return ResourceManager.GetString("Address", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Administrators.
        /// </summary>
        public static string Administrators {
            get {
                return ResourceManager.GetString("Administrators", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Advanced work week report.
        /// </summary>
        public static string Advanced_work_week_report {
            get {
                return ResourceManager.GetString("Advanced_work_week_report", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Afternoon.
        /// </summary>
        public static string Afternoon {
            get {
                return ResourceManager.GetString("Afternoon", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Air Lock.
        /// </summary>
        public static string Air_Lock {
            get {
                return ResourceManager.GetString("Air_Lock", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Alarm Actions.
        /// </summary>
        public static string Alarm_Actions {
            get {
                return ResourceManager.GetString("Alarm_Actions", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Alarm Actions List Report.
        /// </summary>
        public static string Alarm_Actions_List_Report {
            get {
                return ResourceManager.GetString("Alarm_Actions_List_Report", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Alarm Definition.
        /// </summary>
        public static string Alarm_Definition {
            get {
                return ResourceManager.GetString("Alarm_Definition", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Alarm Definitions.
        /// </summary>
        public static string Alarm_Definitions {
            get {
                return ResourceManager.GetString("Alarm_Definitions", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Alarm Definitions List Report.
        /// </summary>
        public static string Alarm_Definitions_List_Report {
            get {
                return ResourceManager.GetString("Alarm_Definitions_List_Report", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Alarm Priority Defaults.
        /// </summary>
        public static string Alarm_Priority_Defaults {
            get {
                return ResourceManager.GetString("Alarm_Priority_Defaults", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Alarm Settings.
        /// </summary>
        public static string Alarm_Settings {
            get {
                return ResourceManager.GetString("Alarm_Settings", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Alarm Status.
        /// </summary>
        public static string Alarm_Status {
            get {
                return ResourceManager.GetString("Alarm_Status", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Alarm viewed.
        /// </summary>
        public static string Alarm_viewed {
            get {
                return ResourceManager.GetString("Alarm_viewed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to All.
        /// </summary>
        public static string All {
            get {
                return ResourceManager.GetString("All", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to All Assigned Cards Report.
        /// </summary>
        public static string All_Assigned_Cards_Report {
            get {
                return ResourceManager.GetString("All_Assigned_Cards_Report", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to All available addresses are in use.
        /// </summary>
        public static string All_available_addresses_are_in_use {
            get {
                return ResourceManager.GetString("All_available_addresses_are_in_use", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to All Cards by Access Level Report.
        /// </summary>
        public static string All_Cards_by_Access_Level_Report {
            get {
                return ResourceManager.GetString("All_Cards_by_Access_Level_Report", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to All Cards Expiring Report.
        /// </summary>
        public static string All_Cards_Expiring_Report {
            get {
                return ResourceManager.GetString("All_Cards_Expiring_Report", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to All Dates.
        /// </summary>
        public static string All_Dates {
            get {
                return ResourceManager.GetString("All_Dates", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to All Files.
        /// </summary>
        public static string All_Files {
            get {
                return ResourceManager.GetString("All_Files", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to All hardware windows associated with this controller will now close.
        /// </summary>
        public static string All_hardware_windows_associated_with_this_controller_will_now_close {
            get {
                return ResourceManager.GetString("All_hardware_windows_associated_with_this_controller_will_now_close", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to All hardware windows associated with this downstream will now close.
        /// </summary>
        public static string All_hardware_windows_associated_with_this_downstream_will_now_close {
            get {
                return ResourceManager.GetString("All_hardware_windows_associated_with_this_downstream_will_now_close", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to All Holidays prior to the year.
        /// </summary>
        public static string All_Holidays_prior_to_the_year {
            get {
                return ResourceManager.GetString("All_Holidays_prior_to_the_year", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to All People For Access Level Report.
        /// </summary>
        public static string All_People_For_Access_Level_Report {
            get {
                return ResourceManager.GetString("All_People_For_Access_Level_Report", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to All Types.
        /// </summary>
        public static string All_Types {
            get {
                return ResourceManager.GetString("All_Types", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to All unsaved changes must be saved before you can import stations.
        /// </summary>
        public static string All_unsaved_changes_must_be_saved_before_you_can_import_stations {
            get {
                return ResourceManager.GetString("All_unsaved_changes_must_be_saved_before_you_can_import_stations", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to All Users By Group Report.
        /// </summary>
        public static string All_Users_By_Group_Report {
            get {
                return ResourceManager.GetString("All_Users_By_Group_Report", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to All Users By Group Report Description.
        /// </summary>
        public static string All_Users_By_Group_Report_Description {
            get {
                return ResourceManager.GetString("All_Users_By_Group_Report_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Allegion.
        /// </summary>
        public static string Allegion {
            get {
                return ResourceManager.GetString("Allegion", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to already exists.
        /// </summary>
        public static string already_exists {
            get {
                return ResourceManager.GetString("already_exists", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Alternate Contact.
        /// </summary>
        public static string Alternate_Contact {
            get {
                return ResourceManager.GetString("Alternate_Contact", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Alternate Manager.
        /// </summary>
        public static string Alternate_Manager {
            get {
                return ResourceManager.GetString("Alternate_Manager", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Alternate Reader.
        /// </summary>
        public static string Alternate_Reader {
            get {
                return ResourceManager.GetString("Alternate_Reader", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Always.
        /// </summary>
        public static string Always {
            get {
                return ResourceManager.GetString("Always", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Amber.
        /// </summary>
        public static string Amber {
            get {
                return ResourceManager.GetString("Amber", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to An error has occured.
        /// </summary>
        public static string An_error_has_occured {
            get {
                return ResourceManager.GetString("An_error_has_occured", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to An error has occured with the reader document the user permissions do not meet the minimum required permissions to open this document.
        /// </summary>
        public static string An_error_has_occured_with_the_reader_document_the_user_permissions_do_not_meet_the_minimum_required_permissions_to_open_this_document {
            get {
                return ResourceManager.GetString("An_error_has_occured_with_the_reader_document_the_user_permissions_do_not_meet_the_minimum_required_permissions_to_open_this_document", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Another user has deleted this controller all associated device windows will now close.
        /// </summary>
        public static string Another_user_has_deleted_this_controller_all_associated_device_windows_will_now_close {
            get {
                return ResourceManager.GetString("Another_user_has_deleted_this_controller_all_associated_device_windows_will_now_close", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Another user has deleted this downstream all associated device windows will now close.
        /// </summary>
        public static string Another_user_has_deleted_this_downstream_all_associated_device_windows_will_now_close {
            get {
                return ResourceManager.GetString("Another_user_has_deleted_this_downstream_all_associated_device_windows_will_now_close", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Anti Passback.
        /// </summary>
        public static string Anti_Passback {
            get {
                return ResourceManager.GetString("Anti_Passback", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Anti Passback Exempt.
        /// </summary>
        public static string Anti_Passback_Exempt {
            get {
                return ResourceManager.GetString("Anti_Passback_Exempt", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Anti Passback Timeout.
        /// </summary>
        public static string Anti_Passback_Timeout {
            get {
                return ResourceManager.GetString("Anti_Passback_Timeout", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Anti Passback Type.
        /// </summary>
        public static string Anti_Passback_Type {
            get {
                return ResourceManager.GetString("Anti_Passback_Type", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Application.
        /// </summary>
        public static string Application {
            get {
                return ResourceManager.GetString("Application", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Application Name.
        /// </summary>
        public static string Application_Name {
            get {
                return ResourceManager.GetString("Application_Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Application name cannot contain special characters.
        /// </summary>
        public static string Application_name_cannot_contain_special_characters {
            get {
                return ResourceManager.GetString("Application_name_cannot_contain_special_characters", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Application name cannot have tailing spaces.
        /// </summary>
        public static string Application_name_cannot_have_tailing_spaces {
            get {
                return ResourceManager.GetString("Application_name_cannot_have_tailing_spaces", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Applications.
        /// </summary>
        public static string Applications {
            get {
                return ResourceManager.GetString("Applications", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Applications List Report.
        /// </summary>
        public static string Applications_List_Report {
            get {
                return ResourceManager.GetString("Applications_List_Report", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Apply Template.
        /// </summary>
        public static string Apply_Template {
            get {
                return ResourceManager.GetString("Apply_Template", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Appointment must not contain duplicate attendees.
        /// </summary>
        public static string Appointment_must_not_contain_duplicate_attendees {
            get {
                return ResourceManager.GetString("Appointment_must_not_contain_duplicate_attendees", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to April.
        /// </summary>
        public static string April {
            get {
                return ResourceManager.GetString("April", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Are you sure you want to change the controller and discard all changes Triggers and procedures are local to the controller.
        /// </summary>
        public static string Are_you_sure_you_want_to_change_the_controller_and_discard_all_changes_Triggers_and_procedures_are_local_to_the_controller {
            get {
                return ResourceManager.GetString("Are_you_sure_you_want_to_change_the_controller_and_discard_all_changes_Triggers_and_procedures_are_local_to_the_controller", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Are you sure you want to delete.
        /// </summary>
        public static string Are_you_sure_you_want_to_delete {
            get {
                return ResourceManager.GetString("Are_you_sure_you_want_to_delete", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Are you sure you want to delete the Door.
        /// </summary>
        public static string Are_you_sure_you_want_to_delete_the_Door {
            get {
                return ResourceManager.GetString("Are_you_sure_you_want_to_delete_the_Door", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Are you sure you want to delete the door contact.
        /// </summary>
        public static string Are_you_sure_you_want_to_delete_the_door_contact {
            get {
                return ResourceManager.GetString("Are_you_sure_you_want_to_delete_the_door_contact", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Are you sure you want to delete the REX.
        /// </summary>
        public static string Are_you_sure_you_want_to_delete_the_REX {
            get {
                return ResourceManager.GetString("Are_you_sure_you_want_to_delete_the_REX", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Are you sure you want to delete the strike.
        /// </summary>
        public static string Are_you_sure_you_want_to_delete_the_strike {
            get {
                return ResourceManager.GetString("Are_you_sure_you_want_to_delete_the_strike", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Are you sure you want to delete this LDAP agent.
        /// </summary>
        public static string Are_you_sure_you_want_to_delete_this_LDAP_agent {
            get {
                return ResourceManager.GetString("Are_you_sure_you_want_to_delete_this_LDAP_agent", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Are You Sure You Want To Procede.
        /// </summary>
        public static string Are_You_Sure_You_Want_To_Procede {
            get {
                return ResourceManager.GetString("Are_You_Sure_You_Want_To_Procede", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Are you sure you would like to create an account without an assigned group.
        /// </summary>
        public static string Are_you_sure_you_would_like_to_create_an_account_without_an_assigned_group {
            get {
                return ResourceManager.GetString("Are_you_sure_you_would_like_to_create_an_account_without_an_assigned_group", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Area.
        /// </summary>
        public static string Area {
            get {
                return ResourceManager.GetString("Area", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Area Assignment.
        /// </summary>
        public static string Area_Assignment {
            get {
                return ResourceManager.GetString("Area_Assignment", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Area Assignments.
        /// </summary>
        public static string Area_Assignments {
            get {
                return ResourceManager.GetString("Area_Assignments", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Area Assignments List Report.
        /// </summary>
        public static string Area_Assignments_List_Report {
            get {
                return ResourceManager.GetString("Area_Assignments_List_Report", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Area Authority.
        /// </summary>
        public static string Area_Authority {
            get {
                return ResourceManager.GetString("Area_Authority", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Area Occupants List Report.
        /// </summary>
        public static string Area_Occupants_List_Report {
            get {
                return ResourceManager.GetString("Area_Occupants_List_Report", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Area Report.
        /// </summary>
        public static string Area_Report {
            get {
                return ResourceManager.GetString("Area_Report", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Areas.
        /// </summary>
        public static string Areas {
            get {
                return ResourceManager.GetString("Areas", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Arrival Reader.
        /// </summary>
        public static string Arrival_Reader {
            get {
                return ResourceManager.GetString("Arrival_Reader", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Arrival Time.
        /// </summary>
        public static string Arrival_Time {
            get {
                return ResourceManager.GetString("Arrival_Time", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Aspect Ratio.
        /// </summary>
        public static string Aspect_Ratio {
            get {
                return ResourceManager.GetString("Aspect_Ratio", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Assign Expiry Date.
        /// </summary>
        public static string Assign_Expiry_Date {
            get {
                return ResourceManager.GetString("Assign_Expiry_Date", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Assign Reader.
        /// </summary>
        public static string Assign_Reader {
            get {
                return ResourceManager.GetString("Assign_Reader", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Assigned Cameras.
        /// </summary>
        public static string Assigned_Cameras {
            get {
                return ResourceManager.GetString("Assigned_Cameras", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Assigned Objects.
        /// </summary>
        public static string Assigned_Objects {
            get {
                return ResourceManager.GetString("Assigned_Objects", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Assigned Objects Report.
        /// </summary>
        public static string Assigned_Objects_Report {
            get {
                return ResourceManager.GetString("Assigned_Objects_Report", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Assume Door Used.
        /// </summary>
        public static string Assume_Door_Used {
            get {
                return ResourceManager.GetString("Assume_Door_Used", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Assume Door Used Reminder.
        /// </summary>
        public static string Assume_Door_Used_Reminder {
            get {
                return ResourceManager.GetString("Assume_Door_Used_Reminder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Attention.
        /// </summary>
        public static string Attention {
            get {
                return ResourceManager.GetString("Attention", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Audit Log Entries.
        /// </summary>
        public static string Audit_Log_Entries {
            get {
                return ResourceManager.GetString("Audit_Log_Entries", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Audit Logs.
        /// </summary>
        public static string Audit_Logs {
            get {
                return ResourceManager.GetString("Audit_Logs", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Audit Logs Report.
        /// </summary>
        public static string Audit_Logs_Report {
            get {
                return ResourceManager.GetString("Audit_Logs_Report", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to August.
        /// </summary>
        public static string August {
            get {
                return ResourceManager.GetString("August", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Authentication Method.
        /// </summary>
        public static string Authentication_Method {
            get {
                return ResourceManager.GetString("Authentication_Method", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Authority.
        /// </summary>
        public static string Authority {
            get {
                return ResourceManager.GetString("Authority", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Auto Enrollment Title.
        /// </summary>
        public static string Auto_Enrollment_Title {
            get {
                return ResourceManager.GetString("Auto_Enrollment_Title", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Auto Size.
        /// </summary>
        public static string Auto_Size {
            get {
                return ResourceManager.GetString("Auto_Size", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Aws Kinesis Alarm Action.
        /// </summary>
        public static string Aws_Kinesis_Alarm_Action {
            get {
                return ResourceManager.GetString("Aws_Kinesis_Alarm_Action", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Aws Kinesis Alarm Action Full.
        /// </summary>
        public static string Aws_Kinesis_Alarm_Action_Full {
            get {
                return ResourceManager.GetString("Aws_Kinesis_Alarm_Action_Full", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Aws Kinesis Event Destination.
        /// </summary>
        public static string Aws_Kinesis_Event_Destination {
            get {
                return ResourceManager.GetString("Aws_Kinesis_Event_Destination", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Aws Kinesis Event Destination Full.
        /// </summary>
        public static string Aws_Kinesis_Event_Destination_Full {
            get {
                return ResourceManager.GetString("Aws_Kinesis_Event_Destination_Full", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Aws Sns Alarm Action.
        /// </summary>
        public static string Aws_Sns_Alarm_Action {
            get {
                return ResourceManager.GetString("Aws_Sns_Alarm_Action", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Aws Sns Alarm Action Full.
        /// </summary>
        public static string Aws_Sns_Alarm_Action_Full {
            get {
                return ResourceManager.GetString("Aws_Sns_Alarm_Action_Full", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Aws Sns Event Destination.
        /// </summary>
        public static string Aws_Sns_Event_Destination {
            get {
                return ResourceManager.GetString("Aws_Sns_Event_Destination", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Aws Sns Event Destination Full.
        /// </summary>
        public static string Aws_Sns_Event_Destination_Full {
            get {
                return ResourceManager.GetString("Aws_Sns_Event_Destination_Full", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Aws Sqs Alarm Action.
        /// </summary>
        public static string Aws_Sqs_Alarm_Action {
            get {
                return ResourceManager.GetString("Aws_Sqs_Alarm_Action", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Aws Sqs Alarm Action Full.
        /// </summary>
        public static string Aws_Sqs_Alarm_Action_Full {
            get {
                return ResourceManager.GetString("Aws_Sqs_Alarm_Action_Full", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Aws Sqs Event Destination.
        /// </summary>
        public static string Aws_Sqs_Event_Destination {
            get {
                return ResourceManager.GetString("Aws_Sqs_Event_Destination", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Aws Sqs Event Destination Full.
        /// </summary>
        public static string Aws_Sqs_Event_Destination_Full {
            get {
                return ResourceManager.GetString("Aws_Sqs_Event_Destination_Full", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Back.
        /// </summary>
        public static string Back {
            get {
                return ResourceManager.GetString("Back", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Back Border Brush.
        /// </summary>
        public static string Back_Border_Brush {
            get {
                return ResourceManager.GetString("Back_Border_Brush", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to KeepObjects.
        /// </summary>
        public static string KeepObjects {
            get {
                return ResourceManager.GetString("KeepObjects", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Missing field header from CSV please check your data and try again.
        /// </summary>
        public static string Missing_field_header_from_CSV_please_check_your_data_and_try_again {
            get {
                return ResourceManager.GetString("Missing_field_header_from_CSV_please_check_your_data_and_try_again", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Mitsubishi Destination Dispatch.
        /// </summary>
        public static string Mitsubishi_Destination_Dispatch {
            get {
                return ResourceManager.GetString("Mitsubishi_Destination_Dispatch", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Mobile.
        /// </summary>
        public static string Mobile {
            get {
                return ResourceManager.GetString("Mobile", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Mobile Access.
        /// </summary>
        public static string Mobile_Access {
            get {
                return ResourceManager.GetString("Mobile_Access", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Mobile Phone.
        /// </summary>
        public static string Mobile_Phone {
            get {
                return ResourceManager.GetString("Mobile_Phone", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Mobile phone number has been modified To proceed with the verification process this information must be saved Would you like to continue.
        /// </summary>
        public static string Mobile_phone_number_has_been_modified_To_proceed_with_the_verification_process_this_information_must_be_saved_Would_you_like_to_continue {
            get {
                return ResourceManager.GetString("Mobile_phone_number_has_been_modified_To_proceed_with_the_verification_process_this_information_must_be_saved_Would_you_like_to_continue", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Mode.
        /// </summary>
        public static string Mode {
            get {
                return ResourceManager.GetString("Mode", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Modify Floor.
        /// </summary>
        public static string Modify_Floor {
            get {
                return ResourceManager.GetString("Modify_Floor", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Modify Pin.
        /// </summary>
        public static string Modify_Pin {
            get {
                return ResourceManager.GetString("Modify_Pin", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Monday.
        /// </summary>
        public static string Monday {
            get {
                return ResourceManager.GetString("Monday", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Monday Observance.
        /// </summary>
        public static string Monday_Observance {
            get {
                return ResourceManager.GetString("Monday_Observance", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to MondayTotal.
        /// </summary>
        public static string MondayTotal {
            get {
                return ResourceManager.GetString("MondayTotal", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Morning.
        /// </summary>
        public static string Morning {
            get {
                return ResourceManager.GetString("Morning", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Multiple Readers Temporary Reader Mode.
        /// </summary>
        public static string Multiple_Readers_Temporary_Reader_Mode {
            get {
                return ResourceManager.GetString("Multiple_Readers_Temporary_Reader_Mode", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Must Change Password.
        /// </summary>
        public static string Must_Change_Password {
            get {
                return ResourceManager.GetString("Must_Change_Password", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Must enter a valid hostname or mac Address.
        /// </summary>
        public static string Must_enter_a_valid_hostname_or_mac_Address {
            get {
                return ResourceManager.GetString("Must_enter_a_valid_hostname_or_mac_Address", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Naming Convention.
        /// </summary>
        public static string Naming_Convention {
            get {
                return ResourceManager.GetString("Naming_Convention", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Network Settings.
        /// </summary>
        public static string Network_Settings {
            get {
                return ResourceManager.GetString("Network_Settings", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to New.
        /// </summary>
        public static string New {
            get {
                return ResourceManager.GetString("New", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to New Access Level.
        /// </summary>
        public static string New_Access_Level {
            get {
                return ResourceManager.GetString("New_Access_Level", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to New Alarm Definition.
        /// </summary>
        public static string New_Alarm_Definition {
            get {
                return ResourceManager.GetString("New_Alarm_Definition", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to New Area Assignment.
        /// </summary>
        public static string New_Area_Assignment {
            get {
                return ResourceManager.GetString("New_Area_Assignment", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to New Aws Kinesis Alarm Action.
        /// </summary>
        public static string New_Aws_Kinesis_Alarm_Action {
            get {
                return ResourceManager.GetString("New_Aws_Kinesis_Alarm_Action", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to New Aws Kinesis Event Destination.
        /// </summary>
        public static string New_Aws_Kinesis_Event_Destination {
            get {
                return ResourceManager.GetString("New_Aws_Kinesis_Event_Destination", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to New Aws Sns Alarm Action.
        /// </summary>
        public static string New_Aws_Sns_Alarm_Action {
            get {
                return ResourceManager.GetString("New_Aws_Sns_Alarm_Action", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to New Aws Sns Event Destination.
        /// </summary>
        public static string New_Aws_Sns_Event_Destination {
            get {
                return ResourceManager.GetString("New_Aws_Sns_Event_Destination", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to New Aws Sqs Alarm Action.
        /// </summary>
        public static string New_Aws_Sqs_Alarm_Action {
            get {
                return ResourceManager.GetString("New_Aws_Sqs_Alarm_Action", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to New Aws Sqs Event Destination.
        /// </summary>
        public static string New_Aws_Sqs_Event_Destination {
            get {
                return ResourceManager.GetString("New_Aws_Sqs_Event_Destination", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to New Badge Type.
        /// </summary>
        public static string New_Badge_Type {
            get {
                return ResourceManager.GetString("New_Badge_Type", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to New Bosch Service.
        /// </summary>
        public static string New_Bosch_Service {
            get {
                return ResourceManager.GetString("New_Bosch_Service", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to New Building.
        /// </summary>
        public static string New_Building {
            get {
                return ResourceManager.GetString("New_Building", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to New Card Format.
        /// </summary>
        public static string New_Card_Format {
            get {
                return ResourceManager.GetString("New_Card_Format", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to New Company.
        /// </summary>
        public static string New_Company {
            get {
                return ResourceManager.GetString("New_Company", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to New Configuration Template.
        /// </summary>
        public static string New_Configuration_Template {
            get {
                return ResourceManager.GetString("New_Configuration_Template", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to New Controller.
        /// </summary>
        public static string New_Controller {
            get {
                return ResourceManager.GetString("New_Controller", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to New Custom Form.
        /// </summary>
        public static string New_Custom_Form {
            get {
                return ResourceManager.GetString("New_Custom_Form", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to New Custom Resistance Table.
        /// </summary>
        public static string New_Custom_Resistance_Table {
            get {
                return ResourceManager.GetString("New_Custom_Resistance_Table", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to New Downstream.
        /// </summary>
        public static string New_Downstream {
            get {
                return ResourceManager.GetString("New_Downstream", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to New Elevator Access Level.
        /// </summary>
        public static string New_Elevator_Access_Level {
            get {
                return ResourceManager.GetString("New_Elevator_Access_Level", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to New Email Template.
        /// </summary>
        public static string New_Email_Template {
            get {
                return ResourceManager.GetString("New_Email_Template", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to New Engage Site.
        /// </summary>
        public static string New_Engage_Site {
            get {
                return ResourceManager.GetString("New_Engage_Site", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to New Execute Procedure.
        /// </summary>
        public static string New_Execute_Procedure {
            get {
                return ResourceManager.GetString("New_Execute_Procedure", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to New expiry date cannot be less than or equal to expires before.
        /// </summary>
        public static string New_expiry_date_cannot_be_less_than_or_equal_to_expires_before {
            get {
                return ResourceManager.GetString("New_expiry_date_cannot_be_less_than_or_equal_to_expires_before", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to New Floorplan.
        /// </summary>
        public static string New_Floorplan {
            get {
                return ResourceManager.GetString("New_Floorplan", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to New Folder.
        /// </summary>
        public static string New_Folder {
            get {
                return ResourceManager.GetString("New_Folder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to New Gateway.
        /// </summary>
        public static string New_Gateway {
            get {
                return ResourceManager.GetString("New_Gateway", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to New Grid Layout.
        /// </summary>
        public static string New_Grid_Layout {
            get {
                return ResourceManager.GetString("New_Grid_Layout", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to New Group.
        /// </summary>
        public static string New_Group {
            get {
                return ResourceManager.GetString("New_Group", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to New Header.
        /// </summary>
        public static string New_Header {
            get {
                return ResourceManager.GetString("New_Header", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to New Holiday.
        /// </summary>
        public static string New_Holiday {
            get {
                return ResourceManager.GetString("New_Holiday", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to New Input.
        /// </summary>
        public static string New_Input {
            get {
                return ResourceManager.GetString("New_Input", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to New Instance.
        /// </summary>
        public static string New_Instance {
            get {
                return ResourceManager.GetString("New_Instance", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to New Kone Cabin Access.
        /// </summary>
        public static string New_Kone_Cabin_Access {
            get {
                return ResourceManager.GetString("New_Kone_Cabin_Access", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to New LDAP Agent.
        /// </summary>
        public static string New_LDAP_Agent {
            get {
                return ResourceManager.GetString("New_LDAP_Agent", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to New LDAP Query.
        /// </summary>
        public static string New_LDAP_Query {
            get {
                return ResourceManager.GetString("New_LDAP_Query", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to New Note.
        /// </summary>
        public static string New_Note {
            get {
                return ResourceManager.GetString("New_Note", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to New Notification.
        /// </summary>
        public static string New_Notification {
            get {
                return ResourceManager.GetString("New_Notification", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to New Output.
        /// </summary>
        public static string New_Output {
            get {
                return ResourceManager.GetString("New_Output", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to New Panel.
        /// </summary>
        public static string New_Panel {
            get {
                return ResourceManager.GetString("New_Panel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to New People Report.
        /// </summary>
        public static string New_People_Report {
            get {
                return ResourceManager.GetString("New_People_Report", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to New Person.
        /// </summary>
        public static string New_Person {
            get {
                return ResourceManager.GetString("New_Person", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to New Project.
        /// </summary>
        public static string New_Project {
            get {
                return ResourceManager.GetString("New_Project", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to New Reader.
        /// </summary>
        public static string New_Reader {
            get {
                return ResourceManager.GetString("New_Reader", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to New Report.
        /// </summary>
        public static string New_Report {
            get {
                return ResourceManager.GetString("New_Report", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to New Safr Controller Info.
        /// </summary>
        public static string New_Safr_Controller_Info {
            get {
                return ResourceManager.GetString("New_Safr_Controller_Info", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to New Schedule.
        /// </summary>
        public static string New_Schedule {
            get {
                return ResourceManager.GetString("New_Schedule", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to New Server.
        /// </summary>
        public static string New_Server {
            get {
                return ResourceManager.GetString("New_Server", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to New Service Container.
        /// </summary>
        public static string New_Service_Container {
            get {
                return ResourceManager.GetString("New_Service_Container", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to New Station.
        /// </summary>
        public static string New_Station {
            get {
                return ResourceManager.GetString("New_Station", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to New Text Field.
        /// </summary>
        public static string New_Text_Field {
            get {
                return ResourceManager.GetString("New_Text_Field", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to New Text Message Template.
        /// </summary>
        public static string New_Text_Message_Template {
            get {
                return ResourceManager.GetString("New_Text_Message_Template", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to New Trigger and Procedure.
        /// </summary>
        public static string New_Trigger_and_Procedure {
            get {
                return ResourceManager.GetString("New_Trigger_and_Procedure", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to New View.
        /// </summary>
        public static string New_View {
            get {
                return ResourceManager.GetString("New_View", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to New Visit.
        /// </summary>
        public static string New_Visit {
            get {
                return ResourceManager.GetString("New_Visit", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to New Web Hook.
        /// </summary>
        public static string New_Web_Hook {
            get {
                return ResourceManager.GetString("New_Web_Hook", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to New Zenitel Exchange.
        /// </summary>
        public static string New_Zenitel_Exchange {
            get {
                return ResourceManager.GetString("New_Zenitel_Exchange", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to No.
        /// </summary>
        public static string No {
            get {
                return ResourceManager.GetString("No", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to No access level defined for lock down Please select an access level in Configure Lockdown on the file menu.
        /// </summary>
        public static string No_access_level_defined_for_lock_down_Please_select_an_access_level_in_Configure_Lockdown_on_the_file_menu {
            get {
                return ResourceManager.GetString("No_access_level_defined_for_lock_down_Please_select_an_access_level_in_Configure_Lockdown_on_the_file_menu", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to No access level defined for reset doors Please select an access level in Configure Lockdown on the file menu.
        /// </summary>
        public static string No_access_level_defined_for_reset_doors_Please_select_an_access_level_in_Configure_Lockdown_on_the_file_menu {
            get {
                return ResourceManager.GetString("No_access_level_defined_for_reset_doors_Please_select_an_access_level_in_Configure_Lockdown_on_the_file_menu", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to No Action.
        /// </summary>
        public static string No_Action {
            get {
                return ResourceManager.GetString("No_Action", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to No Agent Re Sync.
        /// </summary>
        public static string No_Agent_Re_Sync {
            get {
                return ResourceManager.GetString("No_Agent_Re_Sync", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to No Agent Remove.
        /// </summary>
        public static string No_Agent_Remove {
            get {
                return ResourceManager.GetString("No_Agent_Remove", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to No Card.
        /// </summary>
        public static string No_Card {
            get {
                return ResourceManager.GetString("No_Card", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to No Color.
        /// </summary>
        public static string No_Color {
            get {
                return ResourceManager.GetString("No_Color", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to No custom Command Found.
        /// </summary>
        public static string No_custom_Command_Found {
            get {
                return ResourceManager.GetString("No_custom_Command_Found", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to No custom Command Found Full.
        /// </summary>
        public static string No_custom_Command_Found_Full {
            get {
                return ResourceManager.GetString("No_custom_Command_Found_Full", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to No Event.
        /// </summary>
        public static string No_Event {
            get {
                return ResourceManager.GetString("No_Event", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to No event types filtered.
        /// </summary>
        public static string No_event_types_filtered {
            get {
                return ResourceManager.GetString("No_event_types_filtered", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to No favorites defined.
        /// </summary>
        public static string No_favorites_defined {
            get {
                return ResourceManager.GetString("No_favorites_defined", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to No Floor Found.
        /// </summary>
        public static string No_Floor_Found {
            get {
                return ResourceManager.GetString("No_Floor_Found", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to No Groups.
        /// </summary>
        public static string No_Groups {
            get {
                return ResourceManager.GetString("No_Groups", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to No In Reader Filter.
        /// </summary>
        public static string No_In_Reader_Filter {
            get {
                return ResourceManager.GetString("No_In_Reader_Filter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to No Lanmerel One message template found on the badge type.
        /// </summary>
        public static string No_Lanmerel_One_message_template_found_on_the_badge_type {
            get {
                return ResourceManager.GetString("No_Lanmerel_One_message_template_found_on_the_badge_type", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to No New Updates.
        /// </summary>
        public static string No_New_Updates {
            get {
                return ResourceManager.GetString("No_New_Updates", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to No Observance.
        /// </summary>
        public static string No_Observance {
            get {
                return ResourceManager.GetString("No_Observance", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to No Out Reader Filter.
        /// </summary>
        public static string No_Out_Reader_Filter {
            get {
                return ResourceManager.GetString("No_Out_Reader_Filter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to No Override Access Level error.
        /// </summary>
        public static string No_Override_Access_Level_error {
            get {
                return ResourceManager.GetString("No_Override_Access_Level_error", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to No Person Filter.
        /// </summary>
        public static string No_Person_Filter {
            get {
                return ResourceManager.GetString("No_Person_Filter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to No readers filtered.
        /// </summary>
        public static string No_readers_filtered {
            get {
                return ResourceManager.GetString("No_readers_filtered", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to No Report Date Selected.
        /// </summary>
        public static string No_Report_Date_Selected {
            get {
                return ResourceManager.GetString("No_Report_Date_Selected", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to No response from Bosch panel please verify your panel is online.
        /// </summary>
        public static string No_response_from_Bosch_panel_please_verify_your_panel_is_online {
            get {
                return ResourceManager.GetString("No_response_from_Bosch_panel_please_verify_your_panel_is_online", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to No response from Engage Gateway please verify the status of your Gateway.
        /// </summary>
        public static string No_response_from_Engage_Gateway_please_verify_the_status_of_your_Gateway {
            get {
                return ResourceManager.GetString("No_response_from_Engage_Gateway_please_verify_the_status_of_your_Gateway", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to No Selected Person.
        /// </summary>
        public static string No_Selected_Person {
            get {
                return ResourceManager.GetString("No_Selected_Person", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to No Status.
        /// </summary>
        public static string No_Status {
            get {
                return ResourceManager.GetString("No_Status", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to No such host is known.
        /// </summary>
        public static string No_such_host_is_known {
            get {
                return ResourceManager.GetString("No_such_host_is_known", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to None.
        /// </summary>
        public static string None {
            get {
                return ResourceManager.GetString("None", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Normal Grant Access Time.
        /// </summary>
        public static string Normal_Grant_Access_Time {
            get {
                return ResourceManager.GetString("Normal_Grant_Access_Time", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Not On Reader.
        /// </summary>
        public static string Not_On_Reader {
            get {
                return ResourceManager.GetString("Not_On_Reader", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Note.
        /// </summary>
        public static string Note {
            get {
                return ResourceManager.GetString("Note", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Notes.
        /// </summary>
        public static string Notes {
            get {
                return ResourceManager.GetString("Notes", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Notes for.
        /// </summary>
        public static string Notes_for {
            get {
                return ResourceManager.GetString("Notes_for", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Notification.
        /// </summary>
        public static string Notification {
            get {
                return ResourceManager.GetString("Notification", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Notification Action.
        /// </summary>
        public static string Notification_Action {
            get {
                return ResourceManager.GetString("Notification_Action", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Notifications.
        /// </summary>
        public static string Notifications {
            get {
                return ResourceManager.GetString("Notifications", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to November.
        /// </summary>
        public static string November {
            get {
                return ResourceManager.GetString("November", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Number.
        /// </summary>
        public static string Number {
            get {
                return ResourceManager.GetString("Number", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Number Has No Country Code.
        /// </summary>
        public static string Number_Has_No_Country_Code {
            get {
                return ResourceManager.GetString("Number_Has_No_Country_Code", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Number range can only include numeric characters.
        /// </summary>
        public static string Number_range_can_only_include_numeric_characters {
            get {
                return ResourceManager.GetString("Number_range_can_only_include_numeric_characters", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Object Deleted.
        /// </summary>
        public static string Object_Deleted {
            get {
                return ResourceManager.GetString("Object_Deleted", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Objects.
        /// </summary>
        public static string Objects {
            get {
                return ResourceManager.GetString("Objects", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Occurred On.
        /// </summary>
        public static string Occurred_On {
            get {
                return ResourceManager.GetString("Occurred_On", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to October.
        /// </summary>
        public static string October {
            get {
                return ResourceManager.GetString("October", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Odd Parity Bit Length.
        /// </summary>
        public static string Odd_Parity_Bit_Length {
            get {
                return ResourceManager.GetString("Odd_Parity_Bit_Length", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Odd Parity Starting Bit.
        /// </summary>
        public static string Odd_Parity_Starting_Bit {
            get {
                return ResourceManager.GetString("Odd_Parity_Starting_Bit", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Offline Access Method.
        /// </summary>
        public static string Offline_Access_Method {
            get {
                return ResourceManager.GetString("Offline_Access_Method", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to One Off Date.
        /// </summary>
        public static string One_Off_Date {
            get {
                return ResourceManager.GetString("One_Off_Date", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to One time password is incorrect.
        /// </summary>
        public static string One_time_password_is_incorrect {
            get {
                return ResourceManager.GetString("One_time_password_is_incorrect", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Online Access Method.
        /// </summary>
        public static string Online_Access_Method {
            get {
                return ResourceManager.GetString("Online_Access_Method", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Opacity.
        /// </summary>
        public static string Opacity {
            get {
                return ResourceManager.GetString("Opacity", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Operation Id.
        /// </summary>
        public static string Operation_Id {
            get {
                return ResourceManager.GetString("Operation_Id", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Optional.
        /// </summary>
        public static string Optional {
            get {
                return ResourceManager.GetString("Optional", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Origo Configurations.
        /// </summary>
        public static string Origo_Configurations {
            get {
                return ResourceManager.GetString("Origo_Configurations", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Osdp Command Has Timed Out Full.
        /// </summary>
        public static string Osdp_Command_Has_Timed_Out_Full {
            get {
                return ResourceManager.GetString("Osdp_Command_Has_Timed_Out_Full", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to OSDP Command in Progress.
        /// </summary>
        public static string OSDP_Command_in_Progress {
            get {
                return ResourceManager.GetString("OSDP_Command_in_Progress", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Osdp Command Timed Out.
        /// </summary>
        public static string Osdp_Command_Timed_Out {
            get {
                return ResourceManager.GetString("Osdp_Command_Timed_Out", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Otis Destination Dispatch System.
        /// </summary>
        public static string Otis_Destination_Dispatch_System {
            get {
                return ResourceManager.GetString("Otis_Destination_Dispatch_System", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Otis Mode 1.
        /// </summary>
        public static string Otis_Mode_1 {
            get {
                return ResourceManager.GetString("Otis_Mode_1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Otis Mode 2.
        /// </summary>
        public static string Otis_Mode_2 {
            get {
                return ResourceManager.GetString("Otis_Mode_2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Otis Mode 3.
        /// </summary>
        public static string Otis_Mode_3 {
            get {
                return ResourceManager.GetString("Otis_Mode_3", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Otis Mode 4.
        /// </summary>
        public static string Otis_Mode_4 {
            get {
                return ResourceManager.GetString("Otis_Mode_4", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Out Time Adjusted.
        /// </summary>
        public static string Out_Time_Adjusted {
            get {
                return ResourceManager.GetString("Out_Time_Adjusted", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Output.
        /// </summary>
        public static string Output {
            get {
                return ResourceManager.GetString("Output", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Output Summary Report.
        /// </summary>
        public static string Output_Summary_Report {
            get {
                return ResourceManager.GetString("Output_Summary_Report", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Outputs.
        /// </summary>
        public static string Outputs {
            get {
                return ResourceManager.GetString("Outputs", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Outputs List Report.
        /// </summary>
        public static string Outputs_List_Report {
            get {
                return ResourceManager.GetString("Outputs_List_Report", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Panel.
        /// </summary>
        public static string Panel {
            get {
                return ResourceManager.GetString("Panel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Panels.
        /// </summary>
        public static string Panels {
            get {
                return ResourceManager.GetString("Panels", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Panels List Report.
        /// </summary>
        public static string Panels_List_Report {
            get {
                return ResourceManager.GetString("Panels_List_Report", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Parity Bits Formatting.
        /// </summary>
        public static string Parity_Bits_Formatting {
            get {
                return ResourceManager.GetString("Parity_Bits_Formatting", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Passcode.
        /// </summary>
        public static string Passcode {
            get {
                return ResourceManager.GetString("Passcode", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Passcode must be between 3 to 6 digits.
        /// </summary>
        public static string Passcode_must_be_between_3_to_6_digits {
            get {
                return ResourceManager.GetString("Passcode_must_be_between_3_to_6_digits", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Passcode must be numeric.
        /// </summary>
        public static string Passcode_must_be_numeric {
            get {
                return ResourceManager.GetString("Passcode_must_be_numeric", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Passthrough Commands For.
        /// </summary>
        public static string Passthrough_Commands_For {
            get {
                return ResourceManager.GetString("Passthrough_Commands_For", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Password.
        /// </summary>
        public static string Password {
            get {
                return ResourceManager.GetString("Password", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Password doesnt match confirm password.
        /// </summary>
        public static string Password_doesnt_match_confirm_password {
            get {
                return ResourceManager.GetString("Password_doesnt_match_confirm_password", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Password is a required field.
        /// </summary>
        public static string Password_is_a_required_field {
            get {
                return ResourceManager.GetString("Password_is_a_required_field", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Password is incorrect.
        /// </summary>
        public static string Password_is_incorrect {
            get {
                return ResourceManager.GetString("Password_is_incorrect", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Password length must be at least.
        /// </summary>
        public static string Password_length_must_be_at_least {
            get {
                return ResourceManager.GetString("Password_length_must_be_at_least", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Password must be less than 23 characters.
        /// </summary>
        public static string Password_must_be_less_than_23_characters {
            get {
                return ResourceManager.GetString("Password_must_be_less_than_23_characters", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Password Policy.
        /// </summary>
        public static string Password_Policy {
            get {
                return ResourceManager.GetString("Password_Policy", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Pending Update.
        /// </summary>
        public static string Pending_Update {
            get {
                return ResourceManager.GetString("Pending_Update", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Pending Verification.
        /// </summary>
        public static string Pending_Verification {
            get {
                return ResourceManager.GetString("Pending_Verification", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Pending Verification Low Battery.
        /// </summary>
        public static string Pending_Verification_Low_Battery {
            get {
                return ResourceManager.GetString("Pending_Verification_Low_Battery", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to People.
        /// </summary>
        public static string People {
            get {
                return ResourceManager.GetString("People", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to People List.
        /// </summary>
        public static string People_List {
            get {
                return ResourceManager.GetString("People_List", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to People Report.
        /// </summary>
        public static string People_Report {
            get {
                return ResourceManager.GetString("People_Report", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Permission.
        /// </summary>
        public static string Permission {
            get {
                return ResourceManager.GetString("Permission", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Permissions.
        /// </summary>
        public static string Permissions {
            get {
                return ResourceManager.GetString("Permissions", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Permissions for.
        /// </summary>
        public static string Permissions_for {
            get {
                return ResourceManager.GetString("Permissions_for", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Person.
        /// </summary>
        public static string Person {
            get {
                return ResourceManager.GetString("Person", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Person cannot have duplicate card numbers.
        /// </summary>
        public static string Person_cannot_have_duplicate_card_numbers {
            get {
                return ResourceManager.GetString("Person_cannot_have_duplicate_card_numbers", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Phone Number.
        /// </summary>
        public static string Phone_Number {
            get {
                return ResourceManager.GetString("Phone_Number", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Phone Numbers.
        /// </summary>
        public static string Phone_Numbers {
            get {
                return ResourceManager.GetString("Phone_Numbers", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to PIN Code already in use.
        /// </summary>
        public static string PIN_Code_already_in_use {
            get {
                return ResourceManager.GetString("PIN_Code_already_in_use", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to PIN code must be numeric.
        /// </summary>
        public static string PIN_code_must_be_numeric {
            get {
                return ResourceManager.GetString("PIN_code_must_be_numeric", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to PIN Exempt.
        /// </summary>
        public static string PIN_Exempt {
            get {
                return ResourceManager.GetString("PIN_Exempt", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to PIN Settings.
        /// </summary>
        public static string PIN_Settings {
            get {
                return ResourceManager.GetString("PIN_Settings", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Please assign a card format to the controller.
        /// </summary>
        public static string Please_assign_a_card_format_to_the_controller {
            get {
                return ResourceManager.GetString("Please_assign_a_card_format_to_the_controller", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Post event.
        /// </summary>
        public static string Post_event {
            get {
                return ResourceManager.GetString("Post_event", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Pre event.
        /// </summary>
        public static string Pre_event {
            get {
                return ResourceManager.GetString("Pre_event", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to will not receive system messages.
        /// </summary>
        public static string will_not_receive_system_messages {
            get {
                return ResourceManager.GetString("will_not_receive_system_messages", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Work Address.
        /// </summary>
        public static string Work_Address {
            get {
                return ResourceManager.GetString("Work_Address", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Work City.
        /// </summary>
        public static string Work_City {
            get {
                return ResourceManager.GetString("Work_City", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Work Country.
        /// </summary>
        public static string Work_Country {
            get {
                return ResourceManager.GetString("Work_Country", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Work Email.
        /// </summary>
        public static string Work_Email {
            get {
                return ResourceManager.GetString("Work_Email", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Work Phone.
        /// </summary>
        public static string Work_Phone {
            get {
                return ResourceManager.GetString("Work_Phone", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Work Postal Code.
        /// </summary>
        public static string Work_Postal_Code {
            get {
                return ResourceManager.GetString("Work_Postal_Code", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Work Province.
        /// </summary>
        public static string Work_Province {
            get {
                return ResourceManager.GetString("Work_Province", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Work Street.
        /// </summary>
        public static string Work_Street {
            get {
                return ResourceManager.GetString("Work_Street", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Work Week Summary Report.
        /// </summary>
        public static string Work_Week_Summary_Report {
            get {
                return ResourceManager.GetString("Work_Week_Summary_Report", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Would you like to copy to a shared Instance.
        /// </summary>
        public static string Would_you_like_to_copy_to_a_shared_Instance {
            get {
                return ResourceManager.GetString("Would_you_like_to_copy_to_a_shared_Instance", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Would you like to reassign the card to.
        /// </summary>
        public static string Would_you_like_to_reassign_the_card_to {
            get {
                return ResourceManager.GetString("Would_you_like_to_reassign_the_card_to", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Would you like to return to online mode.
        /// </summary>
        public static string Would_you_like_to_return_to_online_mode {
            get {
                return ResourceManager.GetString("Would_you_like_to_return_to_online_mode", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to X.
        /// </summary>
        public static string X {
            get {
                return ResourceManager.GetString("X", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to XML Layout.
        /// </summary>
        public static string XML_Layout {
            get {
                return ResourceManager.GetString("XML_Layout", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Y.
        /// </summary>
        public static string Y {
            get {
                return ResourceManager.GetString("Y", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Years.
        /// </summary>
        public static string Years {
            get {
                return ResourceManager.GetString("Years", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to You are about to change the controller.
        /// </summary>
        public static string You_are_about_to_change_the_controller {
            get {
                return ResourceManager.GetString("You_are_about_to_change_the_controller", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to You are about to close the client.
        /// </summary>
        public static string You_are_about_to_close_the_client {
            get {
                return ResourceManager.GetString("You_are_about_to_close_the_client", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to You are about to copy the floor layout from.
        /// </summary>
        public static string You_are_about_to_copy_the_floor_layout_from {
            get {
                return ResourceManager.GetString("You_are_about_to_copy_the_floor_layout_from", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to You are about to disable instance.
        /// </summary>
        public static string You_are_about_to_disable_instance {
            get {
                return ResourceManager.GetString("You_are_about_to_disable_instance", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to You are about to delete the folder.
        /// </summary>
        public static string You_are_about_to_delete_the_folder {
            get {
                return ResourceManager.GetString("You_are_about_to_delete_the_folder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to You are about to delete the instance.
        /// </summary>
        public static string You_are_about_to_delete_the_instance {
            get {
                return ResourceManager.GetString("You_are_about_to_delete_the_instance", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to You are about to generate a new report the data curently displayed may be changed.
        /// </summary>
        public static string You_are_about_to_generate_a_new_report_the_data_curently_displayed_may_be_changed {
            get {
                return ResourceManager.GetString("You_are_about_to_generate_a_new_report_the_data_curently_displayed_may_be_changed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to You are about to save a password policy with an allowed failed login of zero do you wish to proceed.
        /// </summary>
        public static string You_are_about_to_save_a_password_policy_with_an_allowed_failed_login_of_zero_do_you_wish_to_proceed {
            get {
                return ResourceManager.GetString("You_are_about_to_save_a_password_policy_with_an_allowed_failed_login_of_zero_do_you_wish_to_proceed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to You are changing the permissions on a folder or instance Do you want these permissions to be applied to all objects that are contained in this folder.
        /// </summary>
        public static string You_are_changing_the_permissions_on_a_folder_or_instance_Do_you_want_these_permissions_to_be_applied_to_all_objects_that_are_contained_in_this_folder {
            get {
                return ResourceManager.GetString("You_are_changing_the_permissions_on_a_folder_or_instance_Do_you_want_these_permissions_to_be_applied_to_all_objects_that_are_contained_in_this_folder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to You are running version.
        /// </summary>
        public static string You_are_running_version {
            get {
                return ResourceManager.GetString("You_are_running_version", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to You cannot perform this action Please contact Support.
        /// </summary>
        public static string You_cannot_perform_this_action_Please_contact_Support {
            get {
                return ResourceManager.GetString("You_cannot_perform_this_action_Please_contact_Support", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to You do not have permisson to access this resource.
        /// </summary>
        public static string You_do_not_have_permisson_to_access_this_resource {
            get {
                return ResourceManager.GetString("You_do_not_have_permisson_to_access_this_resource", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Z Index.
        /// </summary>
        public static string Z_Index {
            get {
                return ResourceManager.GetString("Z_Index", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Zip Postal Code.
        /// </summary>
        public static string Zip_Postal_Code {
            get {
                return ResourceManager.GetString("Zip_Postal_Code", resourceCulture);
            }
        }
    }
}
