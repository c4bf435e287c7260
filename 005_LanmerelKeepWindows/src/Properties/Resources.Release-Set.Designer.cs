namespace Lanmerel.Keep.Windows.Properties {
    public partial class Resources {
        
        public static string Release_Notes {
            get {
                return ResourceManager.GetString("Release_Notes", resourceCulture);
            }
        }
        
        public static string Relock_Delay {
            get {
                return ResourceManager.GetString("Relock_Delay", resourceCulture);
            }
        }
        
        public static string Remember_Me {
            get {
                return ResourceManager.GetString("Remember_Me", resourceCulture);
            }
        }
        
        public static string Reminder {
            get {
                return ResourceManager.GetString("Reminder", resourceCulture);
            }
        }
        
        public static string Remove {
            get {
                return ResourceManager.GetString("Remove", resourceCulture);
            }
        }
        
        public static string Remove_Account {
            get {
                return ResourceManager.GetString("Remove_Account", resourceCulture);
            }
        }
        
        public static string Remove_Column {
            get {
                return ResourceManager.GetString("Remove_Column", resourceCulture);
            }
        }
        
        public static string remove_Command {
            get {
                return ResourceManager.GetString("remove_Command", resourceCulture);
            }
        }
        
        public static string Remove_Deactivated_Cards {
            get {
                return ResourceManager.GetString("Remove_Deactivated_Cards", resourceCulture);
            }
        }
        
        public static string Remove_Door_Contact {
            get {
                return ResourceManager.GetString("Remove_Door_Contact", resourceCulture);
            }
        }
        
        public static string Remove_Email_Address {
            get {
                return ResourceManager.GetString("Remove_Email_Address", resourceCulture);
            }
        }
        
        public static string Remove_Feature {
            get {
                return ResourceManager.GetString("Remove_Feature", resourceCulture);
            }
        }
        
        public static string Remove_From_Area {
            get {
                return ResourceManager.GetString("Remove_From_Area", resourceCulture);
            }
        }
        
        public static string Remove_from_Favorites {
            get {
                return ResourceManager.GetString("Remove_from_Favorites", resourceCulture);
            }
        }
        
        public static string Remove_HID {
            get {
                return ResourceManager.GetString("Remove_HID", resourceCulture);
            }
        }
        
        public static string Remove_Identity_Provider_Configuration {
            get {
                return ResourceManager.GetString("Remove_Identity_Provider_Configuration", resourceCulture);
            }
        }
        
        public static string Remove_Image {
            get {
                return ResourceManager.GetString("Remove_Image", resourceCulture);
            }
        }
        
        public static string Remove_License_Discalimer {
            get {
                return ResourceManager.GetString("Remove_License_Discalimer", resourceCulture);
            }
        }
        
        public static string Remove_Mailing_Address {
            get {
                return ResourceManager.GetString("Remove_Mailing_Address", resourceCulture);
            }
        }
        
        public static string Remove_Phone_Number {
            get {
                return ResourceManager.GetString("Remove_Phone_Number", resourceCulture);
            }
        }
        
        public static string Remove_Plugin_Settings {
            get {
                return ResourceManager.GetString("Remove_Plugin_Settings", resourceCulture);
            }
        }
        
        public static string Remove_Restricted_Access {
            get {
                return ResourceManager.GetString("Remove_Restricted_Access", resourceCulture);
            }
        }
        
        public static string Remove_REX {
            get {
                return ResourceManager.GetString("Remove_REX", resourceCulture);
            }
        }
        
        public static string Remove_Service_Provider_Configuration {
            get {
                return ResourceManager.GetString("Remove_Service_Provider_Configuration", resourceCulture);
            }
        }
        
        public static string Remove_Strike {
            get {
                return ResourceManager.GetString("Remove_Strike", resourceCulture);
            }
        }
        
        public static string Rename {
            get {
                return ResourceManager.GetString("Rename", resourceCulture);
            }
        }
        
        public static string Rename_Layout {
            get {
                return ResourceManager.GetString("Rename_Layout", resourceCulture);
            }
        }
        
        public static string Renew_Licenses_On {
            get {
                return ResourceManager.GetString("Renew_Licenses_On", resourceCulture);
            }
        }
        
        public static string Repeat_Count {
            get {
                return ResourceManager.GetString("Repeat_Count", resourceCulture);
            }
        }
        
        public static string Repeated_Pulse {
            get {
                return ResourceManager.GetString("Repeated_Pulse", resourceCulture);
            }
        }
        
        public static string Replay {
            get {
                return ResourceManager.GetString("Replay", resourceCulture);
            }
        }
        
        public static string Report {
            get {
                return ResourceManager.GetString("Report", resourceCulture);
            }
        }
        
        public static string Report_Attendence {
            get {
                return ResourceManager.GetString("Report_Attendence", resourceCulture);
            }
        }
        
        public static string Report_Filters {
            get {
                return ResourceManager.GetString("Report_Filters", resourceCulture);
            }
        }
        
        public static string Report_Generation_Text {
            get {
                return ResourceManager.GetString("Report_Generation_Text", resourceCulture);
            }
        }
        
        public static string Report_Generation_Time {
            get {
                return ResourceManager.GetString("Report_Generation_Time", resourceCulture);
            }
        }
        
        public static string Report_has_to_many_entries {
            get {
                return ResourceManager.GetString("Report_has_to_many_entries", resourceCulture);
            }
        }
        
        public static string Report_Scheduled {
            get {
                return ResourceManager.GetString("Report_Scheduled", resourceCulture);
            }
        }
        
        public static string Report_Settings {
            get {
                return ResourceManager.GetString("Report_Settings", resourceCulture);
            }
        }
        
        public static string Report_Started {
            get {
                return ResourceManager.GetString("Report_Started", resourceCulture);
            }
        }
        
        public static string report_to_large_message_2 {
            get {
                return ResourceManager.GetString("report_to_large_message_2", resourceCulture);
            }
        }
        
        public static string Reporting {
            get {
                return ResourceManager.GetString("Reporting", resourceCulture);
            }
        }
        
        public static string Reports {
            get {
                return ResourceManager.GetString("Reports", resourceCulture);
            }
        }
        
        public static string Reports_And_Tasks {
            get {
                return ResourceManager.GetString("Reports_And_Tasks", resourceCulture);
            }
        }
        
        public static string Require_Lower_Case {
            get {
                return ResourceManager.GetString("Require_Lower_Case", resourceCulture);
            }
        }
        
        public static string Require_Number {
            get {
                return ResourceManager.GetString("Require_Number", resourceCulture);
            }
        }
        
        public static string Require_Special_Character {
            get {
                return ResourceManager.GetString("Require_Special_Character", resourceCulture);
            }
        }
        
        public static string Require_Upper_Case {
            get {
                return ResourceManager.GetString("Require_Upper_Case", resourceCulture);
            }
        }
        
        public static string Required {
            get {
                return ResourceManager.GetString("Required", resourceCulture);
            }
        }
        
        public static string Required_Ack {
            get {
                return ResourceManager.GetString("Required_Ack", resourceCulture);
            }
        }
        
        public static string Requires_Acknowledgement {
            get {
                return ResourceManager.GetString("Requires_Acknowledgement", resourceCulture);
            }
        }
        
        public static string Requires_Escort {
            get {
                return ResourceManager.GetString("Requires_Escort", resourceCulture);
            }
        }
        
        public static string Reset {
            get {
                return ResourceManager.GetString("Reset", resourceCulture);
            }
        }
        
        public static string Reset_Anti_Passback {
            get {
                return ResourceManager.GetString("Reset_Anti_Passback", resourceCulture);
            }
        }
        
        public static string Reset_Area_Sensors {
            get {
                return ResourceManager.GetString("Reset_Area_Sensors", resourceCulture);
            }
        }
        
        public static string Reset_Connected_Reader {
            get {
                return ResourceManager.GetString("Reset_Connected_Reader", resourceCulture);
            }
        }
        
        public static string Reset_Default_Icon {
            get {
                return ResourceManager.GetString("Reset_Default_Icon", resourceCulture);
            }
        }
        
        public static string Reset_Doors {
            get {
                return ResourceManager.GetString("Reset_Doors", resourceCulture);
            }
        }
        
        public static string Reset_Icon {
            get {
                return ResourceManager.GetString("Reset_Icon", resourceCulture);
            }
        }
        
        public static string Reset_Two_Factor_Authentication {
            get {
                return ResourceManager.GetString("Reset_Two_Factor_Authentication", resourceCulture);
            }
        }
        
        public static string Reset_Zoom {
            get {
                return ResourceManager.GetString("Reset_Zoom", resourceCulture);
            }
        }
        
        public static string Resistance {
            get {
                return ResourceManager.GetString("Resistance", resourceCulture);
            }
        }
        
        public static string Resistance_Placeholder {
            get {
                return ResourceManager.GetString("Resistance_Placeholder", resourceCulture);
            }
        }
        
        public static string Restrict_Visitor {
            get {
                return ResourceManager.GetString("Restrict_Visitor", resourceCulture);
            }
        }
        
        public static string Restricted {
            get {
                return ResourceManager.GetString("Restricted", resourceCulture);
            }
        }
        
        public static string Restricted_Access {
            get {
                return ResourceManager.GetString("Restricted_Access", resourceCulture);
            }
        }
        
        public static string Restricted_Access_Confirm {
            get {
                return ResourceManager.GetString("Restricted_Access_Confirm", resourceCulture);
            }
        }
        
        public static string Restricted_Access_List_Report {
            get {
                return ResourceManager.GetString("Restricted_Access_List_Report", resourceCulture);
            }
        }
        
        public static string Restricted_access_requires_a_note {
            get {
                return ResourceManager.GetString("Restricted_access_requires_a_note", resourceCulture);
            }
        }
        
        public static string Restricted_As_Of {
            get {
                return ResourceManager.GetString("Restricted_As_Of", resourceCulture);
            }
        }
        
        public static string Restricted_Visitor {
            get {
                return ResourceManager.GetString("Restricted_Visitor", resourceCulture);
            }
        }
        
        public static string Restricted_Visitor_Report {
            get {
                return ResourceManager.GetString("Restricted_Visitor_Report", resourceCulture);
            }
        }
        
        public static string Restricted_Visitor_Settings {
            get {
                return ResourceManager.GetString("Restricted_Visitor_Settings", resourceCulture);
            }
        }
        
        public static string Restriction_Authority {
            get {
                return ResourceManager.GetString("Restriction_Authority", resourceCulture);
            }
        }
        
        public static string Restriction_Authority_Contact {
            get {
                return ResourceManager.GetString("Restriction_Authority_Contact", resourceCulture);
            }
        }
        
        public static string Restriction_By {
            get {
                return ResourceManager.GetString("Restriction_By", resourceCulture);
            }
        }
        
        public static string Results_may_vary {
            get {
                return ResourceManager.GetString("Results_may_vary", resourceCulture);
            }
        }
        
        public static string Reverse_Bit_Stream {
            get {
                return ResourceManager.GetString("Reverse_Bit_Stream", resourceCulture);
            }
        }
        
        public static string Reverse_Bytes {
            get {
                return ResourceManager.GetString("Reverse_Bytes", resourceCulture);
            }
        }
        
        public static string Revoke_All_Invites {
            get {
                return ResourceManager.GetString("Revoke_All_Invites", resourceCulture);
            }
        }
        
        public static string revoke_all_outstanding {
            get {
                return ResourceManager.GetString("revoke_all_outstanding", resourceCulture);
            }
        }
        
        public static string Revoke_Lanmerel_One_Access {
            get {
                return ResourceManager.GetString("Revoke_Lanmerel_One_Access", resourceCulture);
            }
        }
        
        public static string Revoke_Lanmerel_One_Invites {
            get {
                return ResourceManager.GetString("Revoke_Lanmerel_One_Invites", resourceCulture);
            }
        }
        
        public static string Rewind {
            get {
                return ResourceManager.GetString("Rewind", resourceCulture);
            }
        }
        
        public static string Rewind_Not_supported_by_all_VMS {
            get {
                return ResourceManager.GetString("Rewind_Not_supported_by_all_VMS", resourceCulture);
            }
        }
        
        public static string REX {
            get {
                return ResourceManager.GetString("REX", resourceCulture);
            }
        }
        
        public static string Rex_Disabled_In_Lockdown {
            get {
                return ResourceManager.GetString("Rex_Disabled_In_Lockdown", resourceCulture);
            }
        }
        
        public static string Rex_Faulted {
            get {
                return ResourceManager.GetString("Rex_Faulted", resourceCulture);
            }
        }
        
        public static string Rex_for {
            get {
                return ResourceManager.GetString("Rex_for", resourceCulture);
            }
        }
        
        public static string Rex_Status_Only {
            get {
                return ResourceManager.GetString("Rex_Status_Only", resourceCulture);
            }
        }
        
        public static string Rex_Unlock_Door {
            get {
                return ResourceManager.GetString("Rex_Unlock_Door", resourceCulture);
            }
        }
        
        public static string Right {
            get {
                return ResourceManager.GetString("Right", resourceCulture);
            }
        }
        
        public static string Roles {
            get {
                return ResourceManager.GetString("Roles", resourceCulture);
            }
        }
        
        public static string Rotation {
            get {
                return ResourceManager.GetString("Rotation", resourceCulture);
            }
        }
        
        public static string Round_To_Nearest {
            get {
                return ResourceManager.GetString("Round_To_Nearest", resourceCulture);
            }
        }
        
        public static string RS2_33_Bit_Format {
            get {
                return ResourceManager.GetString("RS2_33_Bit_Format", resourceCulture);
            }
        }
        
        public static string Run_Now {
            get {
                return ResourceManager.GetString("Run_Now", resourceCulture);
            }
        }
        
        public static string Run_Report {
            get {
                return ResourceManager.GetString("Run_Report", resourceCulture);
            }
        }
        
        public static string S_In_Selected_Month {
            get {
                return ResourceManager.GetString("S_In_Selected_Month", resourceCulture);
            }
        }
        
        public static string Safr_Readers {
            get {
                return ResourceManager.GetString("Safr_Readers", resourceCulture);
            }
        }
        
        public static string Safr_SecondFactor_Time_Error {
            get {
                return ResourceManager.GetString("Safr_SecondFactor_Time_Error", resourceCulture);
            }
        }
        
        public static string Safr_Wait_Deny_Time_Error {
            get {
                return ResourceManager.GetString("Safr_Wait_Deny_Time_Error", resourceCulture);
            }
        }
        
        public static string Saml_Configuration {
            get {
                return ResourceManager.GetString("Saml_Configuration", resourceCulture);
            }
        }
        
        public static string Saml_Configurations {
            get {
                return ResourceManager.GetString("Saml_Configurations", resourceCulture);
            }
        }
        
        public static string SAML_Single_Sign_On {
            get {
                return ResourceManager.GetString("SAML_Single_Sign_On", resourceCulture);
            }
        }
        
        public static string Saturday {
            get {
                return ResourceManager.GetString("Saturday", resourceCulture);
            }
        }
        
        public static string SaturdayTotal {
            get {
                return ResourceManager.GetString("SaturdayTotal", resourceCulture);
            }
        }
        
        public static string Save {
            get {
                return ResourceManager.GetString("Save", resourceCulture);
            }
        }
        
        public static string Save_and_Close {
            get {
                return ResourceManager.GetString("Save_and_Close", resourceCulture);
            }
        }
        
        public static string Save_and_Generate {
            get {
                return ResourceManager.GetString("Save_and_Generate", resourceCulture);
            }
        }
        
        public static string Save_As {
            get {
                return ResourceManager.GetString("Save_As", resourceCulture);
            }
        }
        
        public static string Save_As_Shortcut {
            get {
                return ResourceManager.GetString("Save_As_Shortcut", resourceCulture);
            }
        }
        
        public static string Save_Changes {
            get {
                return ResourceManager.GetString("Save_Changes", resourceCulture);
            }
        }
        
        public static string Save_Icon {
            get {
                return ResourceManager.GetString("Save_Icon", resourceCulture);
            }
        }
        
        public static string Save_message_template_locally {
            get {
                return ResourceManager.GetString("Save_message_template_locally", resourceCulture);
            }
        }
        
        public static string Save_message_template_to_the_database {
            get {
                return ResourceManager.GetString("Save_message_template_to_the_database", resourceCulture);
            }
        }
        
        public static string Save_Note {
            get {
                return ResourceManager.GetString("Save_Note", resourceCulture);
            }
        }
        
        public static string Save_Pending_Changes {
            get {
                return ResourceManager.GetString("Save_Pending_Changes", resourceCulture);
            }
        }
        
        public static string Save_Shortcut {
            get {
                return ResourceManager.GetString("Save_Shortcut", resourceCulture);
            }
        }
        
        public static string Save_Template {
            get {
                return ResourceManager.GetString("Save_Template", resourceCulture);
            }
        }
        
        public static string Save_Update {
            get {
                return ResourceManager.GetString("Save_Update", resourceCulture);
            }
        }
        
        public static string Saved_Reports {
            get {
                return ResourceManager.GetString("Saved_Reports", resourceCulture);
            }
        }
        
        public static string Saving_is_disabled_because_there_are_scheduled_access_levels_with_invalid_activation_or_expiry_dates {
            get {
                return ResourceManager.GetString("Saving_is_disabled_because_there_are_scheduled_access_levels_with_invalid_activation_or" +
                        "_expiry_dates", resourceCulture);
            }
        }
        
        public static string Saving_is_disabled_because_there_are_unselected_access_levels {
            get {
                return ResourceManager.GetString("Saving_is_disabled_because_there_are_unselected_access_levels", resourceCulture);
            }
        }
        
        public static string Saving_is_disabled_because_there_are_unselected_scheduled_access_levels {
            get {
                return ResourceManager.GetString("Saving_is_disabled_because_there_are_unselected_scheduled_access_levels", resourceCulture);
            }
        }
        
        public static string Saving_Spinner {
            get {
                return ResourceManager.GetString("Saving_Spinner", resourceCulture);
            }
        }
        
        public static string Scan_Card {
            get {
                return ResourceManager.GetString("Scan_Card", resourceCulture);
            }
        }
        
        public static string Scan_For_Locks {
            get {
                return ResourceManager.GetString("Scan_For_Locks", resourceCulture);
            }
        }
        
        public static string Scanner_Name {
            get {
                return ResourceManager.GetString("Scanner_Name", resourceCulture);
            }
        }
        
        public static string Schedule {
            get {
                return ResourceManager.GetString("Schedule", resourceCulture);
            }
        }
        
        public static string Schedule_Description {
            get {
                return ResourceManager.GetString("Schedule_Description", resourceCulture);
            }
        }
        
        public static string Schedule_Durations {
            get {
                return ResourceManager.GetString("Schedule_Durations", resourceCulture);
            }
        }
        
        public static string Schedule_Ends {
            get {
                return ResourceManager.GetString("Schedule_Ends", resourceCulture);
            }
        }
        
        public static string Schedule_Report {
            get {
                return ResourceManager.GetString("Schedule_Report", resourceCulture);
            }
        }
        
        public static string Schedule_Started {
            get {
                return ResourceManager.GetString("Schedule_Started", resourceCulture);
            }
        }
        
        public static string Scheduled_Access_Level {
            get {
                return ResourceManager.GetString("Scheduled_Access_Level", resourceCulture);
            }
        }
        
        public static string Scheduled_Access_Levels {
            get {
                return ResourceManager.GetString("Scheduled_Access_Levels", resourceCulture);
            }
        }
        
        public static string Scheduled_Report {
            get {
                return ResourceManager.GetString("Scheduled_Report", resourceCulture);
            }
        }
        
        public static string Scheduled_report_cannot_be_edited {
            get {
                return ResourceManager.GetString("Scheduled_report_cannot_be_edited", resourceCulture);
            }
        }
        
        public static string Scheduled_Report_Settings {
            get {
                return ResourceManager.GetString("Scheduled_Report_Settings", resourceCulture);
            }
        }
        
        public static string Scheduled_Reports {
            get {
                return ResourceManager.GetString("Scheduled_Reports", resourceCulture);
            }
        }
        
        public static string Scheduled_Reports_List_Report {
            get {
                return ResourceManager.GetString("Scheduled_Reports_List_Report", resourceCulture);
            }
        }
        
        public static string Scheduled_Task {
            get {
                return ResourceManager.GetString("Scheduled_Task", resourceCulture);
            }
        }
        
        public static string Scheduled_Task_Saved_at {
            get {
                return ResourceManager.GetString("Scheduled_Task_Saved_at", resourceCulture);
            }
        }
        
        public static string Scheduled_Task_Settings {
            get {
                return ResourceManager.GetString("Scheduled_Task_Settings", resourceCulture);
            }
        }
        
        public static string Scheduled_Task_To_Deactivate_stale_Cards {
            get {
                return ResourceManager.GetString("Scheduled_Task_To_Deactivate_stale_Cards", resourceCulture);
            }
        }
        
        public static string Scheduled_Tasks {
            get {
                return ResourceManager.GetString("Scheduled_Tasks", resourceCulture);
            }
        }
        
        public static string Schedules {
            get {
                return ResourceManager.GetString("Schedules", resourceCulture);
            }
        }
        
        public static string Schedules_List_Report {
            get {
                return ResourceManager.GetString("Schedules_List_Report", resourceCulture);
            }
        }
        
        public static string Schindler_Integration {
            get {
                return ResourceManager.GetString("Schindler_Integration", resourceCulture);
            }
        }
        
        public static string Search {
            get {
                return ResourceManager.GetString("Search", resourceCulture);
            }
        }
        
        public static string Second_Color {
            get {
                return ResourceManager.GetString("Second_Color", resourceCulture);
            }
        }
        
        public static string Second_Color_Duration {
            get {
                return ResourceManager.GetString("Second_Color_Duration", resourceCulture);
            }
        }
        
        public static string Second_Factor_Wait_Time {
            get {
                return ResourceManager.GetString("Second_Factor_Wait_Time", resourceCulture);
            }
        }
        
        public static string Second_Factor_Wait_Time_Tip {
            get {
                return ResourceManager.GetString("Second_Factor_Wait_Time_Tip", resourceCulture);
            }
        }
        
        public static string Secondary {
            get {
                return ResourceManager.GetString("Secondary", resourceCulture);
            }
        }
        
        public static string Secondary_Address {
            get {
                return ResourceManager.GetString("Secondary_Address", resourceCulture);
            }
        }
        
        public static string Secondary_Address_Tooltip {
            get {
                return ResourceManager.GetString("Secondary_Address_Tooltip", resourceCulture);
            }
        }
        
        public static string Secure {
            get {
                return ResourceManager.GetString("Secure", resourceCulture);
            }
        }
        
        public static string Secure_Socket_Options {
            get {
                return ResourceManager.GetString("Secure_Socket_Options", resourceCulture);
            }
        }
        
        public static string SecurePin {
            get {
                return ResourceManager.GetString("SecurePin", resourceCulture);
            }
        }
        
        public static string SecurePIN_Code_already_in_use {
            get {
                return ResourceManager.GetString("SecurePIN_Code_already_in_use", resourceCulture);
            }
        }
        
        public static string SecurePin_Delete_Mssg {
            get {
                return ResourceManager.GetString("SecurePin_Delete_Mssg", resourceCulture);
            }
        }
        
        public static string SecurePin_Error_Mssg {
            get {
                return ResourceManager.GetString("SecurePin_Error_Mssg", resourceCulture);
            }
        }
        
        public static string SecurePin_Is_Invalid {
            get {
                return ResourceManager.GetString("SecurePin_Is_Invalid", resourceCulture);
            }
        }
        
        public static string SecurePin_Tooltip {
            get {
                return ResourceManager.GetString("SecurePin_Tooltip", resourceCulture);
            }
        }
        
        public static string Security {
            get {
                return ResourceManager.GetString("Security", resourceCulture);
            }
        }
        
        public static string Security_Access_Controller_ID {
            get {
                return ResourceManager.GetString("Security_Access_Controller_ID", resourceCulture);
            }
        }
        
        public static string Security_Level {
            get {
                return ResourceManager.GetString("Security_Level", resourceCulture);
            }
        }
        
        public static string Security_Level_Tooltip {
            get {
                return ResourceManager.GetString("Security_Level_Tooltip", resourceCulture);
            }
        }
        
        public static string Security_Settings {
            get {
                return ResourceManager.GetString("Security_Settings", resourceCulture);
            }
        }
        
        public static string Select_Action {
            get {
                return ResourceManager.GetString("Select_Action", resourceCulture);
            }
        }
        
        public static string Select_All {
            get {
                return ResourceManager.GetString("Select_All", resourceCulture);
            }
        }
        
        public static string Select_Badge {
            get {
                return ResourceManager.GetString("Select_Badge", resourceCulture);
            }
        }
        
        public static string Select_Command {
            get {
                return ResourceManager.GetString("Select_Command", resourceCulture);
            }
        }
        
        public static string Select_Days {
            get {
                return ResourceManager.GetString("Select_Days", resourceCulture);
            }
        }
        
        public static string Select_Downstream {
            get {
                return ResourceManager.GetString("Select_Downstream", resourceCulture);
            }
        }
        
        public static string Select_Downstream_Series {
            get {
                return ResourceManager.GetString("Select_Downstream_Series", resourceCulture);
            }
        }
        
        public static string Select_Firmware_Package {
            get {
                return ResourceManager.GetString("Select_Firmware_Package", resourceCulture);
            }
        }
        
        public static string Select_Floors {
            get {
                return ResourceManager.GetString("Select_Floors", resourceCulture);
            }
        }
        
        public static string Select_Holiday_Template {
            get {
                return ResourceManager.GetString("Select_Holiday_Template", resourceCulture);
            }
        }
        
        public static string Select_Item {
            get {
                return ResourceManager.GetString("Select_Item", resourceCulture);
            }
        }
        
        public static string Select_Local_Country {
            get {
                return ResourceManager.GetString("Select_Local_Country", resourceCulture);
            }
        }
        
        public static string Select_Manufacturer {
            get {
                return ResourceManager.GetString("Select_Manufacturer", resourceCulture);
            }
        }
        
        public static string Select_Scanner_Region {
            get {
                return ResourceManager.GetString("Select_Scanner_Region", resourceCulture);
            }
        }
        
        public static string Select_Terms {
            get {
                return ResourceManager.GetString("Select_Terms", resourceCulture);
            }
        }
        
        public static string Selected_Cabins {
            get {
                return ResourceManager.GetString("Selected_Cabins", resourceCulture);
            }
        }
        
        public static string Selected_Holidays {
            get {
                return ResourceManager.GetString("Selected_Holidays", resourceCulture);
            }
        }
        
        public static string Selected_Range {
            get {
                return ResourceManager.GetString("Selected_Range", resourceCulture);
            }
        }
        
        public static string Selected_Report_Contains {
            get {
                return ResourceManager.GetString("Selected_Report_Contains", resourceCulture);
            }
        }
        
        public static string Selected_Templates {
            get {
                return ResourceManager.GetString("Selected_Templates", resourceCulture);
            }
        }
        
        public static string Selected_Week {
            get {
                return ResourceManager.GetString("Selected_Week", resourceCulture);
            }
        }
        
        public static string Selected_Weeks {
            get {
                return ResourceManager.GetString("Selected_Weeks", resourceCulture);
            }
        }
        
        public static string Semi_Bold {
            get {
                return ResourceManager.GetString("Semi_Bold", resourceCulture);
            }
        }
        
        public static string Send {
            get {
                return ResourceManager.GetString("Send", resourceCulture);
            }
        }
        
        public static string Send_Email {
            get {
                return ResourceManager.GetString("Send_Email", resourceCulture);
            }
        }
        
        public static string Send_Lanmerel_One_Invitation {
            get {
                return ResourceManager.GetString("Send_Lanmerel_One_Invitation", resourceCulture);
            }
        }
        
        public static string Send_Notification {
            get {
                return ResourceManager.GetString("Send_Notification", resourceCulture);
            }
        }
        
        public static string Send_Password {
            get {
                return ResourceManager.GetString("Send_Password", resourceCulture);
            }
        }
        
        public static string Send_SMS {
            get {
                return ResourceManager.GetString("Send_SMS", resourceCulture);
            }
        }
        
        public static string Sending_the_Osdp_commands {
            get {
                return ResourceManager.GetString("Sending_the_Osdp_commands", resourceCulture);
            }
        }
        
        public static string September {
            get {
                return ResourceManager.GetString("September", resourceCulture);
            }
        }
        
        public static string Serial_Number {
            get {
                return ResourceManager.GetString("Serial_Number", resourceCulture);
            }
        }
        
        public static string Series_2_Downstream {
            get {
                return ResourceManager.GetString("Series_2_Downstream", resourceCulture);
            }
        }
        
        public static string Series_3_Downstream {
            get {
                return ResourceManager.GetString("Series_3_Downstream", resourceCulture);
            }
        }
        
        public static string Server {
            get {
                return ResourceManager.GetString("Server", resourceCulture);
            }
        }
        
        public static string Server_Address {
            get {
                return ResourceManager.GetString("Server_Address", resourceCulture);
            }
        }
        
        public static string Server_address_must_not_contain_spaces {
            get {
                return ResourceManager.GetString("Server_address_must_not_contain_spaces", resourceCulture);
            }
        }
        
        public static string Server_Settings {
            get {
                return ResourceManager.GetString("Server_Settings", resourceCulture);
            }
        }
        
        public static string Server_Version {
            get {
                return ResourceManager.GetString("Server_Version", resourceCulture);
            }
        }
        
        public static string Servers {
            get {
                return ResourceManager.GetString("Servers", resourceCulture);
            }
        }
        
        public static string Servers_List_Report {
            get {
                return ResourceManager.GetString("Servers_List_Report", resourceCulture);
            }
        }
        
        public static string Service_Container {
            get {
                return ResourceManager.GetString("Service_Container", resourceCulture);
            }
        }
        
        public static string Service_Containers {
            get {
                return ResourceManager.GetString("Service_Containers", resourceCulture);
            }
        }
        
        public static string Service_Provider {
            get {
                return ResourceManager.GetString("Service_Provider", resourceCulture);
            }
        }
        
        public static string Service_Provider_Certificate {
            get {
                return ResourceManager.GetString("Service_Provider_Certificate", resourceCulture);
            }
        }
        
        public static string Service_Url_Cannot_be_empty {
            get {
                return ResourceManager.GetString("Service_Url_Cannot_be_empty", resourceCulture);
            }
        }
        
        public static string Set {
            get {
                return ResourceManager.GetString("Set", resourceCulture);
            }
        }
        
        public static string Set_Camera_View {
            get {
                return ResourceManager.GetString("Set_Camera_View", resourceCulture);
            }
        }
        
        public static string Set_Current_Folder {
            get {
                return ResourceManager.GetString("Set_Current_Folder", resourceCulture);
            }
        }
        
        public static string Set_Current_Instance {
            get {
                return ResourceManager.GetString("Set_Current_Instance", resourceCulture);
            }
        }
        
        public static string Set_Filter {
            get {
                return ResourceManager.GetString("Set_Filter", resourceCulture);
            }
        }
        
        public static string Set_Icon {
            get {
                return ResourceManager.GetString("Set_Icon", resourceCulture);
            }
        }
        
        public static string Set_Keypad_Display_Text {
            get {
                return ResourceManager.GetString("Set_Keypad_Display_Text", resourceCulture);
            }
        }
        
        public static string Set_Kone_Flags {
            get {
                return ResourceManager.GetString("Set_Kone_Flags", resourceCulture);
            }
        }
        
        public static string Set_Late_To_Close {
            get {
                return ResourceManager.GetString("Set_Late_To_Close", resourceCulture);
            }
        }
        
        public static string Set_Maximum_Events_10000 {
            get {
                return ResourceManager.GetString("Set_Maximum_Events_10000", resourceCulture);
            }
        }
        
        public static string Set_Occupancy {
            get {
                return ResourceManager.GetString("Set_Occupancy", resourceCulture);
            }
        }
        
        public static string Set_Person_Mapping {
            get {
                return ResourceManager.GetString("Set_Person_Mapping", resourceCulture);
            }
        }
        
        public static string Set_Restricted_Access {
            get {
                return ResourceManager.GetString("Set_Restricted_Access", resourceCulture);
            }
        }
        
        public static string Set_Sked_Time {
            get {
                return ResourceManager.GetString("Set_Sked_Time", resourceCulture);
            }
        }
        
        public static string Set_the_level_of_detailed_information_provided_on_failed_login {
            get {
                return ResourceManager.GetString("Set_the_level_of_detailed_information_provided_on_failed_login", resourceCulture);
            }
        }
        
        public static string Set_Time {
            get {
                return ResourceManager.GetString("Set_Time", resourceCulture);
            }
        }
        
        public static string Set_to_iCLASS_SE_Only {
            get {
                return ResourceManager.GetString("Set_to_iCLASS_SE_Only", resourceCulture);
            }
        }
        
        public static string Set_to_SEOS_iCLASS_iCLASS_SE_and_Prox {
            get {
                return ResourceManager.GetString("Set_to_SEOS_iCLASS_iCLASS_SE_and_Prox", resourceCulture);
            }
        }
        
        public static string Set_to_SEOS_only {
            get {
                return ResourceManager.GetString("Set_to_SEOS_only", resourceCulture);
            }
        }
    }
}
