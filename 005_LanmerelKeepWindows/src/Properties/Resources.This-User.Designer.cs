namespace Lanmerel.Keep.Windows.Properties {
    public partial class Resources {
        
        /// <summary>
        ///   Looks up a localized string similar to This field takes a Boolean Expression to leverage Data available in the Alarm. The filter editor can only be used when theres an assigned event type..
        /// </summary>
        public static string This_field_takes_a_Boolean_Expression_to_leverage_Data_available_in_the_Alarm_The_filter_editor_can_only_be_used_when_theres_an_assigned_event_type {
            get {
                return ResourceManager.GetString("This_field_takes_a_Boolean_Expression_to_leverage_Data_available_in_the_Alarm_The_filt" +
                    "er_editor_can_only_be_used_when_theres_an_assigned_event_type", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to This instance does not contain any Kone Cabin access object. please create one..
        /// </summary>
        public static string This_instance_does_not_contain_any_Kone_Cabin_access_object_please_create_one {
            get {
                return ResourceManager.GetString("This_instance_does_not_contain_any_Kone_Cabin_access_object_please_create_one", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to This is a shorter message about the alarm that can be leveraged for SMS..
        /// </summary>
        public static string This_is_a_shorter_message_about_the_alarm_that_can_be_leveraged_for_SMS {
            get {
                return ResourceManager.GetString("This_is_a_shorter_message_about_the_alarm_that_can_be_leveraged_for_SMS", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to This is permanent and cannot be undone..
        /// </summary>
        public static string This_is_permanent_and_cannot_be_undone {
            get {
                return ResourceManager.GetString("This_is_permanent_and_cannot_be_undone", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to This is the message that will display in the Live Monitor for this Alarm.
        /// </summary>
        public static string This_is_the_message_that_will_display_in_the_Live_Monitor_for_this_Alarm {
            get {
                return ResourceManager.GetString("This_is_the_message_that_will_display_in_the_Live_Monitor_for_this_Alarm", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to This login name is already in use. Please select another login name..
        /// </summary>
        public static string This_login_name_is_already_in_use_Please_select_another_login_name {
            get {
                return ResourceManager.GetString("This_login_name_is_already_in_use_Please_select_another_login_name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to This Month.
        /// </summary>
        public static string This_Month {
            get {
                return ResourceManager.GetString("This_Month", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to This object has been modified by another user. Would you like to discard all changes and refresh..
        /// </summary>
        public static string This_object_has_been_modified_by_another_user_Would_you_like_to_discard_all_changes_and_refresh {
            get {
                return ResourceManager.GetString("This_object_has_been_modified_by_another_user_Would_you_like_to_discard_all_changes_an" +
                    "d_refresh", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to This page does not contain all available items. Would you like to load a maximum of 10,000 events for printing?.
        /// </summary>
        public static string This_page_does_not_contain_all_available_items_Would_you_like_to_load_a_maximum_of_10000_events_for_printing {
            get {
                return ResourceManager.GetString("This_page_does_not_contain_all_available_items_Would_you_like_to_load_a_maximum_of_1000" +
                    "0_events_for_printing", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to This page does not contain all available items. Would you like to load all items for printing?.
        /// </summary>
        public static string This_page_does_not_contain_all_available_items_Would_you_like_to_load_all_items_for_printing {
            get {
                return ResourceManager.GetString("This_page_does_not_contain_all_available_items_Would_you_like_to_load_all_items_for_pri" +
                    "nting", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to This page does not contain all available items. Would you like to load all items for sorting?.
        /// </summary>
        public static string This_page_does_not_contain_all_available_items_Would_you_like_to_load_all_items_for_sorting {
            get {
                return ResourceManager.GetString("This_page_does_not_contain_all_available_items_Would_you_like_to_load_all_items_for_sor" +
                    "ting", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to This person has no cards assigned.
        /// </summary>
        public static string This_person_has_no_cards_assigned {
            get {
                return ResourceManager.GetString("This_person_has_no_cards_assigned", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to This value can be changed in user settings..
        /// </summary>
        public static string This_value_can_be_changed_user_settings {
            get {
                return ResourceManager.GetString("This_value_can_be_changed_user_settings", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to This Week.
        /// </summary>
        public static string This_Week {
            get {
                return ResourceManager.GetString("This_Week", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to This will overwrite your Engage reader configuration. Are you sure you want to continue.
        /// </summary>
        public static string This_will_overwrite_your_engage_reader_configuration_Are_you_sure_you_want_to_continue {
            get {
                return ResourceManager.GetString("This_will_overwrite_your_engage_reader_configuration_Are_you_sure_you_want_to_continue" +
                    "", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to this will replace any floor currently assigned to: .
        /// </summary>
        public static string this_will_replace_any_floor_currently_assigned_to {
            get {
                return ResourceManager.GetString("this_will_replace_any_floor_currently_assigned_to", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Thursday.
        /// </summary>
        public static string Thursday {
            get {
                return ResourceManager.GetString("Thursday", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Thu.
        /// </summary>
        public static string ThursdayTotal {
            get {
                return ResourceManager.GetString("ThursdayTotal", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to ThyssenKrupp.
        /// </summary>
        public static string ThyssenKrupp {
            get {
                return ResourceManager.GetString("ThyssenKrupp", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to ThyssenKrupp Controller.
        /// </summary>
        public static string ThyssenKrupp_Controller {
            get {
                return ResourceManager.GetString("ThyssenKrupp_Controller", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to ThyssenKrupp Destination Dispatch.
        /// </summary>
        public static string ThyssenKrupp_Destination_Dispatch {
            get {
                return ResourceManager.GetString("ThyssenKrupp_Destination_Dispatch", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to ThyssenKrupp Flags.
        /// </summary>
        public static string ThyssenKrupp_Flags {
            get {
                return ResourceManager.GetString("ThyssenKrupp_Flags", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to ThyssenKrupp Settings.
        /// </summary>
        public static string ThyssenKrupp_Settings {
            get {
                return ResourceManager.GetString("ThyssenKrupp_Settings", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Time.
        /// </summary>
        public static string Time {
            get {
                return ResourceManager.GetString("Time", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Time After Target.
        /// </summary>
        public static string Time_After_Target {
            get {
                return ResourceManager.GetString("Time_After_Target", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Time and Attendance Report.
        /// </summary>
        public static string Time_and_Attendance_Report {
            get {
                return ResourceManager.GetString("Time_and_Attendance_Report", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Time Format.
        /// </summary>
        public static string Time_Format_For_All_Users_Report {
            get {
                return ResourceManager.GetString("Time_Format_For_All_Users_Report", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Time Frame.
        /// </summary>
        public static string Time_Frame {
            get {
                return ResourceManager.GetString("Time_Frame", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Time Frame cannot be empty..
        /// </summary>
        public static string Time_Frame_cannot_be_empty {
            get {
                return ResourceManager.GetString("Time_Frame_cannot_be_empty", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Time Range.
        /// </summary>
        public static string Time_Range {
            get {
                return ResourceManager.GetString("Time_Range", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Time Zone.
        /// </summary>
        public static string Time_Zone {
            get {
                return ResourceManager.GetString("Time_Zone", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Timed.
        /// </summary>
        public static string Timed {
            get {
                return ResourceManager.GetString("Timed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Timed Access History.
        /// </summary>
        public static string Timed_Access_History {
            get {
                return ResourceManager.GetString("Timed_Access_History", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Timed Access History (Min).
        /// </summary>
        public static string Timed_Access_History_Min {
            get {
                return ResourceManager.GetString("Timed_Access_History_Min", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Timed Area Based.
        /// </summary>
        public static string Timed_Area_Based {
            get {
                return ResourceManager.GetString("Timed_Area_Based", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Timed Area (Min).
        /// </summary>
        public static string Timed_Area_Min {
            get {
                return ResourceManager.GetString("Timed_Area_Min", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Timed (Min).
        /// </summary>
        public static string Timed_Min {
            get {
                return ResourceManager.GetString("Timed_Min", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Timeout Time(ms).
        /// </summary>
        public static string Timeout_Time_ms {
            get {
                return ResourceManager.GetString("Timeout_Time_ms", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Title.
        /// </summary>
        public static string Title {
            get {
                return ResourceManager.GetString("Title", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to To.
        /// </summary>
        public static string To {
            get {
                return ResourceManager.GetString("To", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to To Area.
        /// </summary>
        public static string To_Area {
            get {
                return ResourceManager.GetString("To_Area", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to To Area cannot be the same value as From Area.
        /// </summary>
        public static string To_Area_cannot_be_the_same_value_as_From_Area {
            get {
                return ResourceManager.GetString("To_Area_cannot_be_the_same_value_as_From_Area", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to To Date.
        /// </summary>
        public static string To_Date {
            get {
                return ResourceManager.GetString("To_Date", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Today.
        /// </summary>
        public static string Today {
            get {
                return ResourceManager.GetString("Today", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Tomorrow.
        /// </summary>
        public static string Tomorrow {
            get {
                return ResourceManager.GetString("Tomorrow", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Top.
        /// </summary>
        public static string Top {
            get {
                return ResourceManager.GetString("Top", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Topic Arn.
        /// </summary>
        public static string Topic_Arn {
            get {
                return ResourceManager.GetString("Topic_Arn", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Total.
        /// </summary>
        public static string Total {
            get {
                return ResourceManager.GetString("Total", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Total Holiday Days:  .
        /// </summary>
        public static string Total_Holiday_Days {
            get {
                return ResourceManager.GetString("Total_Holiday_Days", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Total Holiday Days Added: .
        /// </summary>
        public static string Total_Holiday_Days_Added {
            get {
                return ResourceManager.GetString("Total_Holiday_Days_Added", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Total Holiday Days Removed: .
        /// </summary>
        public static string Total_Holiday_Days_Removed {
            get {
                return ResourceManager.GetString("Total_Holiday_Days_Removed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Total Hours.
        /// </summary>
        public static string Total_Hours {
            get {
                return ResourceManager.GetString("Total_Hours", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Total Readers Affected.
        /// </summary>
        public static string Total_Readers_Affected {
            get {
                return ResourceManager.GetString("Total_Readers_Affected", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Trade Management.
        /// </summary>
        public static string Trade_Management {
            get {
                return ResourceManager.GetString("Trade_Management", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Transistor Layer One.
        /// </summary>
        public static string Transistor_Layer_One {
            get {
                return ResourceManager.GetString("Transistor_Layer_One", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Transistor Layer One Relay.
        /// </summary>
        public static string Transistor_Layer_One_Relay {
            get {
                return ResourceManager.GetString("Transistor_Layer_One_Relay", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Transistor Layer Two.
        /// </summary>
        public static string Transistor_Layer_Two {
            get {
                return ResourceManager.GetString("Transistor_Layer_Two", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Transistor Layer Two Relay.
        /// </summary>
        public static string Transistor_Layer_Two_Relay {
            get {
                return ResourceManager.GetString("Transistor_Layer_Two_Relay", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Transitor Layer Settings.
        /// </summary>
        public static string Transitor_Layer_Settings {
            get {
                return ResourceManager.GetString("Transitor_Layer_Settings", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Trigger.
        /// </summary>
        public static string Trigger {
            get {
                return ResourceManager.GetString("Trigger", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Trigger in.
        /// </summary>
        public static string Trigger_in {
            get {
                return ResourceManager.GetString("Trigger_in", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Triggers and Procedures.
        /// </summary>
        public static string Triggers_and_Procedures {
            get {
                return ResourceManager.GetString("Triggers_and_Procedures", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Triggers and Procedures List Report.
        /// </summary>
        public static string Triggers_and_Procedures_List_Report {
            get {
                return ResourceManager.GetString("Triggers_and_Procedures_List_Report", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to TTL for Foreign Device (BBMD) (Seconds).
        /// </summary>
        public static string TTL_for_Foreign_Device_BBMD_Seconds {
            get {
                return ResourceManager.GetString("TTL_for_Foreign_Device_BBMD_Seconds", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Tuesday.
        /// </summary>
        public static string Tuesday {
            get {
                return ResourceManager.GetString("Tuesday", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Tue.
        /// </summary>
        public static string TuesdayTotal {
            get {
                return ResourceManager.GetString("TuesdayTotal", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Turnstile.
        /// </summary>
        public static string Turnstile {
            get {
                return ResourceManager.GetString("Turnstile", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Turnstile Mode.
        /// </summary>
        public static string Turnstile_Mode {
            get {
                return ResourceManager.GetString("Turnstile_Mode", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Enables interlocked turnstile mode for reader pairs using an elevator driver. In interlocked turnstile mode only one reader in the pair can request egress access at a time..
        /// </summary>
        public static string Turnstile_Mode_Tooltip {
            get {
                return ResourceManager.GetString("Turnstile_Mode_Tooltip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Twilio Account SID.
        /// </summary>
        public static string Twilio_Account_SID {
            get {
                return ResourceManager.GetString("Twilio_Account_SID", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Twilio Authentication Token.
        /// </summary>
        public static string Twilio_Authentication_Token {
            get {
                return ResourceManager.GetString("Twilio_Authentication_Token", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Twilio From Phone Number.
        /// </summary>
        public static string Twilio_From_Phone_Number {
            get {
                return ResourceManager.GetString("Twilio_From_Phone_Number", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to 2 Card Control.
        /// </summary>
        public static string Two_Card_Control {
            get {
                return ResourceManager.GetString("Two_Card_Control", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Require Two-Factor Authentication.
        /// </summary>
        public static string Two_Factor_Authentication {
            get {
                return ResourceManager.GetString("Two_Factor_Authentication", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Two-Factor Authentication will be applied immediately upon enabling. Please ensure you have a valid mobile phone number..
        /// </summary>
        public static string Two_Factor_Authentication_will_be_applied_immediately_upon_enabling_Please_ensure_you_have_a_valid_mobile_phone_number {
            get {
                return ResourceManager.GetString("Two_Factor_Authentication_will_be_applied_immediately_upon_enabling_Please_ensure_you_h" +
                    "ave_a_valid_mobile_phone_number", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to 2-Person Rule.
        /// </summary>
        public static string Two_Person_Rule {
            get {
                return ResourceManager.GetString("Two_Person_Rule", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Type.
        /// </summary>
        public static string Type {
            get {
                return ResourceManager.GetString("Type", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Types.
        /// </summary>
        public static string Types {
            get {
                return ResourceManager.GetString("Types", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Ultra Black.
        /// </summary>
        public static string Ultra_Black {
            get {
                return ResourceManager.GetString("Ultra_Black", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Ultra Bold.
        /// </summary>
        public static string Ultra_Bold {
            get {
                return ResourceManager.GetString("Ultra_Bold", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Ultra Light.
        /// </summary>
        public static string Ultra_Light {
            get {
                return ResourceManager.GetString("Ultra_Light", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unable to add camera. The license limit has been reached. Please increase camera licenses to add another camera..
        /// </summary>
        public static string Unable_to_add_camera_The_license_limit_has_been_reached_Please_increase_camera_licenses_to_add_another_camera {
            get {
                return ResourceManager.GetString("Unable_to_add_camera_The_license_limit_has_been_reached_Please_increase_camera_licenses" +
                    "_to_add_another_camera", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unable to add Door Contact - address is in use.
        /// </summary>
        public static string Unable_to_add_Door_Contact_address_is_in_use {
            get {
                return ResourceManager.GetString("Unable_to_add_Door_Contact_address_is_in_use", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unable to add elevator reader to access level.
        /// </summary>
        public static string Unable_to_add_elevator_reader_to_access_level {
            get {
                return ResourceManager.GetString("Unable_to_add_elevator_reader_to_access_level", resourceCulture);
            }
        }
        
        /// <summary>
        ///     Looks up a localized string similar to Unable to add favorites for .
        /// </summary>
        public static string Unable_to_add_favorites_for {
            get {
                return ResourceManager.GetString("Unable_to_add_favorites_for", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unable To Add More Holidays, License Limit Reached..
        /// </summary>
        public static string Unable_To_Add_More_Holidays {
            get {
                return ResourceManager.GetString("Unable_To_Add_More_Holidays", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unable to add panel. The license limit has been reached. Please increase panel licenses to add another panel..
        /// </summary>
        public static string Unable_to_add_panel_The_license_limit_has_been_reached_Please_increase_panel_licenses_to_add_another_panel {
            get {
                return ResourceManager.GetString("Unable_to_add_panel_The_license_limit_has_been_reached_Please_increase_panel_licenses_t" +
                    "o_add_another_panel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unable to add photo because it is encoded in an unsupported format. Please use a different photo and try again..
        /// </summary>
        public static string Unable_to_add_photo_because_it_is_encoded_in_an_unsupported_format {
            get {
                return ResourceManager.GetString("Unable_to_add_photo_because_it_is_encoded_in_an_unsupported_format", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unable to add reader. The license limit has been reached. Please increase reader licenses to add another reader..
        /// </summary>
        public static string Unable_to_add_reader_The_license_limit_has_been_reached_Please_increase_reader_licenses_to_add_another_reader {
            get {
                return ResourceManager.GetString("Unable_to_add_reader_The_license_limit_has_been_reached_Please_increase_reader_licenses" +
                    "_to_add_another_reader", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unable to add reader to elevator access level.
        /// </summary>
        public static string Unable_to_add_reader_to_elevator_access_level {
            get {
                return ResourceManager.GetString("Unable_to_add_reader_to_elevator_access_level", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unable to add REX - address is in use.
        /// </summary>
        public static string Unable_to_add_REX_address_is_in_use {
            get {
                return ResourceManager.GetString("Unable_to_add_REX_address_is_in_use", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unable to add shared instance. The license limit has been reached. Please increase shared instance licenses to add another shared instance..
        /// </summary>
        public static string Unable_to_add_shared_instance_The_license_limit_has_been_reached_Please_increase_shared_instance_licenses_to_add_another_shared_instance {
            get {
                return ResourceManager.GetString("Unable_to_add_shared_instance_The_license_limit_has_been_reached_Please_increase_shared" +
                    "_instance_licenses_to_add_another_shared_instance", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unable to add Strike - address is in use.
        /// </summary>
        public static string Unable_to_add_Strike_address_is_in_use {
            get {
                return ResourceManager.GetString("Unable_to_add_Strike_address_is_in_use", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unable to assign card - Encoded card number already in use..
        /// </summary>
        public static string Unable_to_assign_card_Encoded_card_number_already_in_use {
            get {
                return ResourceManager.GetString("Unable_to_assign_card_Encoded_card_number_already_in_use", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unable to assign readers to an egress reader. Please add an Engage site..
        /// </summary>
        public static string Unable_to_assign_readers_Please_add_an_engage_site {
            get {
                return ResourceManager.GetString("Unable_to_assign_readers_Please_add_an_engage_site", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unable to change password - Old password is incorrect.
        /// </summary>
        public static string Unable_to_change_password_Old_password_is_incorrect {
            get {
                return ResourceManager.GetString("Unable_to_change_password_Old_password_is_incorrect", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unable to connect to.
        /// </summary>
        public static string Unable_to_connect_to {
            get {
                return ResourceManager.GetString("Unable_to_connect_to", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unable to connect to device .
        /// </summary>
        public static string Unable_to_connect_to_device {
            get {
                return ResourceManager.GetString("Unable_to_connect_to_device", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unable to connect to server. Please check your internet connection and try again..
        /// </summary>
        public static string Unable_to_connect_to_server_Please_check_your_internet_connection_and_try_again {
            get {
                return ResourceManager.GetString("Unable_to_connect_to_server_Please_check_your_internet_connection_and_try_again", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unable to create instance because the parent instance type is not licensed for this operation..
        /// </summary>
        public static string Unable_to_create_instance_because_the_parent_instance_type_is_not_licensed_for_this_operation {
            get {
                return ResourceManager.GetString("Unable_to_create_instance_because_the_parent_instance_type_is_not_licensed_for_this_op" +
                    "eration", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unable to delete the current user..
        /// </summary>
        public static string Unable_to_delete_the_current_user {
            get {
                return ResourceManager.GetString("Unable_to_delete_the_current_user", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unable to get the list of available plugins.
        /// </summary>
        public static string Unable_to_get_the_list_of_available_plugins {
            get {
                return ResourceManager.GetString("Unable_to_get_the_list_of_available_plugins", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unable to invite team member - Invitation has already been sent to this email address..
        /// </summary>
        public static string Unable_to_invite_team_member_Invitation_has_already_been_sent_to_this_email_address {
            get {
                return ResourceManager.GetString("Unable_to_invite_team_member_Invitation_has_already_been_sent_to_this_email_address", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unable to open.
        /// </summary>
        public static string Unable_to_open {
            get {
                return ResourceManager.GetString("Unable_to_open", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unable to open inactive port.
        /// </summary>
        public static string Unable_to_open_inactive_port {
            get {
                return ResourceManager.GetString("Unable_to_open_inactive_port", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unable to open user editor - Cannot find associated person..
        /// </summary>
        public static string Unable_to_open_user_editor_Cannot_find_associated_person {
            get {
                return ResourceManager.GetString("Unable_to_open_user_editor_Cannot_find_associated_person", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unable To Print.
        /// </summary>
        public static string Unable_to_Print {
            get {
                return ResourceManager.GetString("Unable_to_Print", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unable to process image. Please use a smaller image..
        /// </summary>
        public static string Unable_to_process_image_Please_use_a_smaller_image {
            get {
                return ResourceManager.GetString("Unable_to_process_image_Please_use_a_smaller_image", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unable to read CSV. Please check your data and try again..
        /// </summary>
        public static string Unable_to_read_CSV_please_check_your_data_and_try_again {
            get {
                return ResourceManager.GetString("Unable_to_read_CSV_please_check_your_data_and_try_again", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unable To Read Printer Settings.
        /// </summary>
        public static string Unable_To_Read_Printer_Settings {
            get {
                return ResourceManager.GetString("Unable_To_Read_Printer_Settings", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unable to reassign card - Encoded card number already in use..
        /// </summary>
        public static string Unable_to_reassign_card_Encoded_card_number_already_in_use {
            get {
                return ResourceManager.GetString("Unable_to_reassign_card_Encoded_card_number_already_in_use", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unable to Reassign the current user..
        /// </summary>
        public static string Unable_to_Reassign_the_current_user {
            get {
                return ResourceManager.GetString("Unable_to_Reassign_the_current_user", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unable to remove favorites for .
        /// </summary>
        public static string Unable_to_remove_favorites_for {
            get {
                return ResourceManager.GetString("Unable_to_remove_favorites_for", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unable to rename.
        /// </summary>
        public static string Unable_to_rename {
            get {
                return ResourceManager.GetString("Unable_to_rename", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unable To Send Lanmerel OneInvite..
        /// </summary>
        public static string Unable_to_send_Lanmerel_One_invite {
            get {
                return ResourceManager.GetString("Unable_to_send_Lanmerel_One_invite", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unable To Send Lanmerel OneInvite. You Have Reached Your License Limit..
        /// </summary>
        public static string Unable_to_Send_Lanmerel_One_Invite_because_the_license_limit_is_reached {
            get {
                return ResourceManager.GetString("Unable_to_Send_Lanmerel_One_Invite_because_the_license_limit_is_reached", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unable to send one time password. Please try again..
        /// </summary>
        public static string Unable_to_send_one_time_password_please_try_again {
            get {
                return ResourceManager.GetString("Unable_to_send_one_time_password_please_try_again", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unable to take ownership for.
        /// </summary>
        public static string Unable_to_take_ownership_for {
            get {
                return ResourceManager.GetString("Unable_to_take_ownership_for", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unable to view audit log entries for.
        /// </summary>
        public static string Unable_to_view_audit_log_entries_for {
            get {
                return ResourceManager.GetString("Unable_to_view_audit_log_entries_for", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unable to view event history for.
        /// </summary>
        public static string Unable_to_view_event_history_for {
            get {
                return ResourceManager.GetString("Unable_to_view_event_history_for", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unable to view live monitoring for.
        /// </summary>
        public static string Unable_to_view_live_monitoring_for {
            get {
                return ResourceManager.GetString("Unable_to_view_live_monitoring_for", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unable to view permissions for.
        /// </summary>
        public static string Unable_to_view_permissions_for {
            get {
                return ResourceManager.GetString("Unable_to_view_permissions_for", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unable to view visual verification for.
        /// </summary>
        public static string Unable_to_view_visual_verification_for {
            get {
                return ResourceManager.GetString("Unable_to_view_visual_verification_for", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unconfirmed.
        /// </summary>
        public static string Unconfirmed {
            get {
                return ResourceManager.GetString("Unconfirmed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unexpected error occured during login..
        /// </summary>
        public static string Unexpected_error_occured_during_login {
            get {
                return ResourceManager.GetString("Unexpected_error_occured_during_login", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unexpected Exception.
        /// </summary>
        public static string Unexpected_exception {
            get {
                return ResourceManager.GetString("Unexpected_exception", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unexpected exception in.
        /// </summary>
        public static string Unexpected_exception_in {
            get {
                return ResourceManager.GetString("Unexpected_exception_in", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unique ID.
        /// </summary>
        public static string Unique_ID {
            get {
                return ResourceManager.GetString("Unique_ID", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unknown.
        /// </summary>
        public static string Unknown {
            get {
                return ResourceManager.GetString("Unknown", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unknown Person.
        /// </summary>
        public static string Unknown_Person {
            get {
                return ResourceManager.GetString("Unknown_Person", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unlimited Occupants.
        /// </summary>
        public static string Unlimited_Occupants {
            get {
                return ResourceManager.GetString("Unlimited_Occupants", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unlock.
        /// </summary>
        public static string Unlock {
            get {
                return ResourceManager.GetString("Unlock", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unlock Connected Reader.
        /// </summary>
        public static string Unlock_Connected_Reader {
            get {
                return ResourceManager.GetString("Unlock_Connected_Reader", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unlock On RTE.
        /// </summary>
        public static string Unlock_On_RTE {
            get {
                return ResourceManager.GetString("Unlock_On_RTE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unlock Schedules.
        /// </summary>
        public static string Unlock_Schedules {
            get {
                return ResourceManager.GetString("Unlock_Schedules", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unlock Time.
        /// </summary>
        public static string Unlock_Time {
            get {
                return ResourceManager.GetString("Unlock_Time", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unlocked.
        /// </summary>
        public static string Unlocked {
            get {
                return ResourceManager.GetString("Unlocked", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to UnMask.
        /// </summary>
        public static string UnMask {
            get {
                return ResourceManager.GetString("UnMask", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unmask Door Forced Open.
        /// </summary>
        public static string Unmask_Door_Forced_Open {
            get {
                return ResourceManager.GetString("Unmask_Door_Forced_Open", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unmask Door Held Open.
        /// </summary>
        public static string Unmask_Door_Held_Open {
            get {
                return ResourceManager.GetString("Unmask_Door_Held_Open", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unpaid Lunch (Min).
        /// </summary>
        public static string Unpaid_Lunch {
            get {
                return ResourceManager.GetString("Unpaid_Lunch", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unpaid Lunch (Min).
        /// </summary>
        public static string Unpaid_Lunch_Min {
            get {
                return ResourceManager.GetString("Unpaid_Lunch_Min", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unrestrict.
        /// </summary>
        public static string Unresrict {
            get {
                return ResourceManager.GetString("Unresrict", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unrestricted.
        /// </summary>
        public static string Unrestricted {
            get {
                return ResourceManager.GetString("Unrestricted", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unsaved Changes Must Be Saved.
        /// </summary>
        public static string Unsaved_Changes_Must_Be_Saved {
            get {
                return ResourceManager.GetString("Unsaved_Changes_Must_Be_Saved", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unsaved changes must be saved before viewing the clicked display page..
        /// </summary>
        public static string Unsaved_changes_must_be_saved_badge_type {
            get {
                return ResourceManager.GetString("Unsaved_changes_must_be_saved_badge_type", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unsaved changes must be saved before viewing the ID Report..
        /// </summary>
        public static string Unsaved_changes_must_be_saved_before_viewing_the_ID_Report {
            get {
                return ResourceManager.GetString("Unsaved_changes_must_be_saved_before_viewing_the_ID_Report", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to 1 - Yes.
        /// </summary>
        public static string UnSupervised_No {
            get {
                return ResourceManager.GetString("UnSupervised_No", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to 0 - No.
        /// </summary>
        public static string UnSupervised_Yes {
            get {
                return ResourceManager.GetString("UnSupervised_Yes", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unsupported OSDP Downstream.
        /// </summary>
        public static string Unsuported_Osdp_Downstream {
            get {
                return ResourceManager.GetString("Unsuported_Osdp_Downstream", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unsupported OSDP Downstream (Only Enbabled With OSDP Secure Channel).
        /// </summary>
        public static string Unsuported_Osdp_Downstream_Full {
            get {
                return ResourceManager.GetString("Unsuported_Osdp_Downstream_Full", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The filter query uses one or more partial matches that are currently not supported by this editor. Please manually modify the filter query, or remove it to use the filter editor..
        /// </summary>
        public static string Unsupported_filter_query_Please_manually_modify_the_filter_query_or_remove_it_to_use_the_filter_editor {
            get {
                return ResourceManager.GetString("Unsupported_filter_query_Please_manually_modify_the_filter_query_or_remove_it_to_use_the" +
                    "_filter_editor", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unused Card Mode.
        /// </summary>
        public static string Unused_Card_Mode {
            get {
                return ResourceManager.GetString("Unused_Card_Mode", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Update.
        /// </summary>
        public static string Update {
            get {
                return ResourceManager.GetString("Update", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Update All Passcodes.
        /// </summary>
        public static string Update_All_Passcodes {
            get {
                return ResourceManager.GetString("Update_All_Passcodes", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Update Complete! This app will now restart.
        /// </summary>
        public static string Update_Complete_This_App_Will_Now_Restart {
            get {
                return ResourceManager.GetString("Update_Complete_This_App_Will_Now_Restart", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Update Filter.
        /// </summary>
        public static string Update_Filter {
            get {
                return ResourceManager.GetString("Update_Filter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Update Firmware.
        /// </summary>
        public static string Update_Firmware {
            get {
                return ResourceManager.GetString("Update_Firmware", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Automatically update Firmware.
        /// </summary>
        public static string Update_Firmware_Notification {
            get {
                return ResourceManager.GetString("Update_Firmware_Notification", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Update Frequency (Seconds).
        /// </summary>
        public static string Update_Frequency_Seconds {
            get {
                return ResourceManager.GetString("Update_Frequency_Seconds", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Update Holidays Warning.
        /// </summary>
        public static string Update_Holidays_Warning {
            get {
                return ResourceManager.GetString("Update_Holidays_Warning", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Update OEM Code.
        /// </summary>
        public static string Update_OEMCode {
            get {
                return ResourceManager.GetString("Update_OEMCode", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Updated On.
        /// </summary>
        public static string Updated_On {
            get {
                return ResourceManager.GetString("Updated_On", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Updating.
        /// </summary>
        public static string Updating {
            get {
                return ResourceManager.GetString("Updating", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Upgrade To V2.
        /// </summary>
        public static string Upgrade_to_V2_force {
            get {
                return ResourceManager.GetString("Upgrade_to_V2_force", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Upgrade To V2.
        /// </summary>
        public static string Upgrade_to_V2_no_force {
            get {
                return ResourceManager.GetString("Upgrade_to_V2_no_force", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Upgrades a Demo instance to Enterprise. .
        /// </summary>
        public static string Upgrades_a_Demo_instance_to_Enterprise {
            get {
                return ResourceManager.GetString("Upgrades_a_Demo_instance_to_Enterprise", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Upgrades a Demo instance to Standard. .
        /// </summary>
        public static string Upgrades_a_Demo_instance_to_Standard {
            get {
                return ResourceManager.GetString("Upgrades_a_Demo_instance_to_Standard", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Upgrades a Standard instance to Enterprise. .
        /// </summary>
        public static string Upgrades_a_Standard_instance_to_Enterprise {
            get {
                return ResourceManager.GetString("Upgrades_a_Standard_instance_to_Enterprise", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Upload.
        /// </summary>
        public static string Upload {
            get {
                return ResourceManager.GetString("Upload", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Upload CSV.
        /// </summary>
        public static string Upload_CSV {
            get {
                return ResourceManager.GetString("Upload_CSV", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Upload Floorplan.
        /// </summary>
        public static string Upload_Floorplan {
            get {
                return ResourceManager.GetString("Upload_Floorplan", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Upload Map.
        /// </summary>
        public static string Upload_Map {
            get {
                return ResourceManager.GetString("Upload_Map", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Upper Case.
        /// </summary>
        public static string Upper_Case {
            get {
                return ResourceManager.GetString("Upper_Case", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Url.
        /// </summary>
        public static string Url {
            get {
                return ResourceManager.GetString("Url", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Url Scheme must be http or https.
        /// </summary>
        public static string Url_scheme_must_be_http_or_https {
            get {
                return ResourceManager.GetString("Url_scheme_must_be_http_or_https", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to US Federal.
        /// </summary>
        public static string US_Federal {
            get {
                return ResourceManager.GetString("US_Federal", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to USA.
        /// </summary>
        public static string USA {
            get {
                return ResourceManager.GetString("USA", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Use Card.
        /// </summary>
        public static string Use_Card {
            get {
                return ResourceManager.GetString("Use_Card", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Use Default.
        /// </summary>
        public static string Use_Default {
            get {
                return ResourceManager.GetString("Use_Default", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Use Local Time.
        /// </summary>
        public static string Use_Local_Time {
            get {
                return ResourceManager.GetString("Use_Local_Time", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Use Manager Level.
        /// </summary>
        public static string Use_Manager_Level {
            get {
                return ResourceManager.GetString("Use_Manager_Level", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Use REX AUX Input.
        /// </summary>
        public static string Use_Rex_AUX {
            get {
                return ResourceManager.GetString("Use_Rex_AUX", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Use Secure Channel.
        /// </summary>
        public static string Use_Secure_Channel {
            get {
                return ResourceManager.GetString("Use_Secure_Channel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Use SSL.
        /// </summary>
        public static string Use_SSL {
            get {
                return ResourceManager.GetString("Use_SSL", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Should mail be sent via TLS..
        /// </summary>
        public static string Use_SSL_Tool_Tip {
            get {
                return ResourceManager.GetString("Use_SSL_Tool_Tip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Use Strike Follower.
        /// </summary>
        public static string Use_Strike_Follower {
            get {
                return ResourceManager.GetString("Use_Strike_Follower", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Use your TFA application to scan this QR code so that your token can be accessed through your device.
        /// </summary>
        public static string Use_your_TFA_application_to_scan_this_QR_code_so_that_your_token_can_be_accessed_through_your_device {
            get {
                return ResourceManager.GetString("Use_your_TFA_application_to_scan_this_QR_code_so_that_your_token_can_be_accessed_throug" +
                    "h_your_device", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Used/Licensed.
        /// </summary>
        public static string Used_Licensed {
            get {
                return ResourceManager.GetString("Used_Licensed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to User.
        /// </summary>
        public static string User {
            get {
                return ResourceManager.GetString("User", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to User Count.
        /// </summary>
        public static string User_Count {
            get {
                return ResourceManager.GetString("User_Count", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to User Group.
        /// </summary>
        public static string User_Group {
            get {
                return ResourceManager.GetString("User_Group", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to User Groups.
        /// </summary>
        public static string User_Groups {
            get {
                return ResourceManager.GetString("User_Groups", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to User Interface.
        /// </summary>
        public static string User_Interface {
            get {
                return ResourceManager.GetString("User_Interface", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to User is disabled and cannot log in..
        /// </summary>
        public static string User_is_disabled_and_cannot_log_in {
            get {
                return ResourceManager.GetString("User_is_disabled_and_cannot_log_in", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to User Number.
        /// </summary>
        public static string User_Number {
            get {
                return ResourceManager.GetString("User_Number", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to User Range.
        /// </summary>
        public static string User_Range {
            get {
                return ResourceManager.GetString("User_Range", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Set User Number Range for To Date. Set Min User Number to 1 for Unlimited Uses. Max User Number is 252..
        /// </summary>
        public static string User_Range_Tooltip {
            get {
                return ResourceManager.GetString("User_Range_Tooltip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to User Settings.
        /// </summary>
        public static string User_Settings {
            get {
                return ResourceManager.GetString("User_Settings", resourceCulture);
            }
        }
    }
}
