#pragma warning disable 1591

namespace Lanmerel.Keep.Windows.Properties {
    
    
    public partial class Resources {
        
        public static string Set_Watch_Mode {
            get {
                return ResourceManager.GetString("Set_Watch_Mode", resourceCulture);
            }
        }
        
        public static string Sets_holiday_to_master_master_holidays_can_be_subscribed_to_by_lower_instances_and_changes_effect_all_subscribers {
            get {
                return ResourceManager.GetString("Sets_holiday_to_master_master_holidays_can_be_subscribed_to_by_lower_instances_and_c" +
                        "hanges_effect_all_subscribers", resourceCulture);
            }
        }
        
        public static string Sets_holiday_to_shared_shared_holidays_can_be_subscribed_to_by_lower_instances_and_changes_effect_all_subscribers {
            get {
                return ResourceManager.GetString("Sets_holiday_to_shared_shared_holidays_can_be_subscribed_to_by_lower_instances_and_" +
                        "changes_effect_all_subscribers", resourceCulture);
            }
        }
        
        public static string Sets_the_area_to_airlock_which_allows_for_only_one_door_to_be_open_at_a_time_meaning_that_you_must_close_any_open_doors_before_proceeding {
            get {
                return ResourceManager.GetString("Sets_the_area_to_airlock_which_allows_for_only_one_door_to_be_open_at_a_time_meanin" +
                        "g_that_you_must_close_any_open_doors_before_proceeding", resourceCulture);
            }
        }
        
        public static string Sets_the_escort_type_of_all_people_within_this_access_level {
            get {
                return ResourceManager.GetString("Sets_the_escort_type_of_all_people_within_this_access_level", resourceCulture);
            }
        }
        
        public static string Setting_Type {
            get {
                return ResourceManager.GetString("Setting_Type", resourceCulture);
            }
        }
        
        public static string Settings {
            get {
                return ResourceManager.GetString("Settings", resourceCulture);
            }
        }
        
        public static string Setup_Two_Factor_Authentication {
            get {
                return ResourceManager.GetString("Setup_Two_Factor_Authentication", resourceCulture);
            }
        }
        
        public static string Shared_Holiday {
            get {
                return ResourceManager.GetString("Shared_Holiday", resourceCulture);
            }
        }
        
        public static string Shared_Holidays {
            get {
                return ResourceManager.GetString("Shared_Holidays", resourceCulture);
            }
        }
        
        public static string Shared_Instance {
            get {
                return ResourceManager.GetString("Shared_Instance", resourceCulture);
            }
        }
        
        public static string Shared_Instances {
            get {
                return ResourceManager.GetString("Shared_Instances", resourceCulture);
            }
        }
        
        public static string Shift {
            get {
                return ResourceManager.GetString("Shift", resourceCulture);
            }
        }
        
        public static string Shorted_Line {
            get {
                return ResourceManager.GetString("Shorted_Line", resourceCulture);
            }
        }
        
        public static string Show_Alarms_Only {
            get {
                return ResourceManager.GetString("Show_Alarms_Only", resourceCulture);
            }
        }
        
        public static string Show_All_People_For_Selected_Access_Level {
            get {
                return ResourceManager.GetString("Show_All_People_For_Selected_Access_Level", resourceCulture);
            }
        }
        
        public static string Show_All_Readers_For_Selected_Access_Level {
            get {
                return ResourceManager.GetString("Show_All_Readers_For_Selected_Access_Level", resourceCulture);
            }
        }
        
        public static string Show_Info {
            get {
                return ResourceManager.GetString("Show_Info", resourceCulture);
            }
        }
        
        public static string Show_Password {
            get {
                return ResourceManager.GetString("Show_Password", resourceCulture);
            }
        }
        
        public static string Show_PIN {
            get {
                return ResourceManager.GetString("Show_PIN", resourceCulture);
            }
        }
        
        public static string Show_Status {
            get {
                return ResourceManager.GetString("Show_Status", resourceCulture);
            }
        }
        
        public static string Show_VAR_Managed_Holidays {
            get {
                return ResourceManager.GetString("Show_VAR_Managed_Holidays", resourceCulture);
            }
        }
        
        public static string Show_VAR_Shared_Holidays {
            get {
                return ResourceManager.GetString("Show_VAR_Shared_Holidays", resourceCulture);
            }
        }
        
        public static string Shun_On_RTE {
            get {
                return ResourceManager.GetString("Shun_On_RTE", resourceCulture);
            }
        }
        
        public static string Shun_Time {
            get {
                return ResourceManager.GetString("Shun_Time", resourceCulture);
            }
        }
        
        public static string Sign_Authentication_Request {
            get {
                return ResourceManager.GetString("Sign_Authentication_Request", resourceCulture);
            }
        }
        
        public static string Signal_Quality {
            get {
                return ResourceManager.GetString("Signal_Quality", resourceCulture);
            }
        }
        
        public static string Signature {
            get {
                return ResourceManager.GetString("Signature", resourceCulture);
            }
        }
        
        public static string Signature_for {
            get {
                return ResourceManager.GetString("Signature_for", resourceCulture);
            }
        }
        
        public static string Silence_Area_Bells {
            get {
                return ResourceManager.GetString("Silence_Area_Bells", resourceCulture);
            }
        }
        
        public static string Simulate_Card_Read {
            get {
                return ResourceManager.GetString("Simulate_Card_Read", resourceCulture);
            }
        }
        
        public static string Simulate_PIN {
            get {
                return ResourceManager.GetString("Simulate_PIN", resourceCulture);
            }
        }
        
        public static string Simulate_Reader_Input {
            get {
                return ResourceManager.GetString("Simulate_Reader_Input", resourceCulture);
            }
        }
        
        public static string Single_Sign_On {
            get {
                return ResourceManager.GetString("Single_Sign_On", resourceCulture);
            }
        }
        
        public static string Site {
            get {
                return ResourceManager.GetString("Site", resourceCulture);
            }
        }
        
        public static string Sked_Number {
            get {
                return ResourceManager.GetString("Sked_Number", resourceCulture);
            }
        }
        
        public static string Skeds {
            get {
                return ResourceManager.GetString("Skeds", resourceCulture);
            }
        }
        
        public static string Skeds_must_not_contain_duplicate_sked_numbers_Please_select_a_different_sked_number_for {
            get {
                return ResourceManager.GetString("Skeds_must_not_contain_duplicate_sked_numbers_Please_select_a_different_sked_number_" +
                        "for", resourceCulture);
            }
        }
        
        public static string Slave {
            get {
                return ResourceManager.GetString("Slave", resourceCulture);
            }
        }
        
        public static string Sleep_Mode {
            get {
                return ResourceManager.GetString("Sleep_Mode", resourceCulture);
            }
        }
        
        public static string Sliding_Expiry {
            get {
                return ResourceManager.GetString("Sliding_Expiry", resourceCulture);
            }
        }
        
        public static string Slight {
            get {
                return ResourceManager.GetString("Slight", resourceCulture);
            }
        }
        
        public static string Smart_Card {
            get {
                return ResourceManager.GetString("Smart_Card", resourceCulture);
            }
        }
        
        public static string SMS {
            get {
                return ResourceManager.GetString("SMS", resourceCulture);
            }
        }
        
        public static string SMS_Template {
            get {
                return ResourceManager.GetString("SMS_Template", resourceCulture);
            }
        }
        
        public static string SMTP_Host {
            get {
                return ResourceManager.GetString("SMTP_Host", resourceCulture);
            }
        }
        
        public static string SMTP_Settings {
            get {
                return ResourceManager.GetString("SMTP_Settings", resourceCulture);
            }
        }
        
        public static string Soft {
            get {
                return ResourceManager.GetString("Soft", resourceCulture);
            }
        }
        
        public static string Sort_Column {
            get {
                return ResourceManager.GetString("Sort_Column", resourceCulture);
            }
        }
        
        public static string Sound_Effect {
            get {
                return ResourceManager.GetString("Sound_Effect", resourceCulture);
            }
        }
        
        public static string Sound_Effects {
            get {
                return ResourceManager.GetString("Sound_Effects", resourceCulture);
            }
        }
        
        public static string Sound_Effects_Cannot_Exceed {
            get {
                return ResourceManager.GetString("Sound_Effects_Cannot_Exceed", resourceCulture);
            }
        }
        
        public static string Sound_Volume {
            get {
                return ResourceManager.GetString("Sound_Volume", resourceCulture);
            }
        }
        
        public static string Sound_Volume_Tip {
            get {
                return ResourceManager.GetString("Sound_Volume_Tip", resourceCulture);
            }
        }
        
        public static string Source_Type {
            get {
                return ResourceManager.GetString("Source_Type", resourceCulture);
            }
        }
        
        public static string Span_Scope {
            get {
                return ResourceManager.GetString("Span_Scope", resourceCulture);
            }
        }
        
        public static string Special_37_Bit_Parity_Check {
            get {
                return ResourceManager.GetString("Special_37_Bit_Parity_Check", resourceCulture);
            }
        }
        
        public static string Special_Date {
            get {
                return ResourceManager.GetString("Special_Date", resourceCulture);
            }
        }
        
        public static string Specific_Time {
            get {
                return ResourceManager.GetString("Specific_Time", resourceCulture);
            }
        }
        
        public static string Speed {
            get {
                return ResourceManager.GetString("Speed", resourceCulture);
            }
        }
        
        public static string Split {
            get {
                return ResourceManager.GetString("Split", resourceCulture);
            }
        }
        
        public static string Spoofing_Protection_level {
            get {
                return ResourceManager.GetString("Spoofing_Protection_level", resourceCulture);
            }
        }
        
        public static string SSL_On_Connect {
            get {
                return ResourceManager.GetString("SSL_On_Connect", resourceCulture);
            }
        }
        
        public static string SSO_Configuration {
            get {
                return ResourceManager.GetString("SSO_Configuration", resourceCulture);
            }
        }
        
        public static string SSO_Login {
            get {
                return ResourceManager.GetString("SSO_Login", resourceCulture);
            }
        }
        
        public static string Stack_Trace {
            get {
                return ResourceManager.GetString("Stack_Trace", resourceCulture);
            }
        }
        
        public static string Standalone {
            get {
                return ResourceManager.GetString("Standalone", resourceCulture);
            }
        }
        
        public static string Standard {
            get {
                return ResourceManager.GetString("Standard", resourceCulture);
            }
        }
        
        public static string Start {
            get {
                return ResourceManager.GetString("Start", resourceCulture);
            }
        }
        
        public static string Start_at_Bit {
            get {
                return ResourceManager.GetString("Start_at_Bit", resourceCulture);
            }
        }
        
        public static string Start_Date {
            get {
                return ResourceManager.GetString("Start_Date", resourceCulture);
            }
        }
        
        public static string Start_date_cannot_be_greater_than_end_date {
            get {
                return ResourceManager.GetString("Start_date_cannot_be_greater_than_end_date", resourceCulture);
            }
        }
        
        public static string Start_Linking_Mode {
            get {
                return ResourceManager.GetString("Start_Linking_Mode", resourceCulture);
            }
        }
        
        public static string Start_Time {
            get {
                return ResourceManager.GetString("Start_Time", resourceCulture);
            }
        }
        
        public static string Start_TLS {
            get {
                return ResourceManager.GetString("Start_TLS", resourceCulture);
            }
        }
        
        public static string Start_TLS_When_Available {
            get {
                return ResourceManager.GetString("Start_TLS_When_Available", resourceCulture);
            }
        }
        
        public static string Start_Year {
            get {
                return ResourceManager.GetString("Start_Year", resourceCulture);
            }
        }
        
        public static string Starting_At {
            get {
                return ResourceManager.GetString("Starting_At", resourceCulture);
            }
        }
        
        public static string Starting_Bit {
            get {
                return ResourceManager.GetString("Starting_Bit", resourceCulture);
            }
        }
        
        public static string Starting_On {
            get {
                return ResourceManager.GetString("Starting_On", resourceCulture);
            }
        }
        
        public static string Startup_Document_Window {
            get {
                return ResourceManager.GetString("Startup_Document_Window", resourceCulture);
            }
        }
        
        public static string Startup_Floorplan {
            get {
                return ResourceManager.GetString("Startup_Floorplan", resourceCulture);
            }
        }
        
        public static string Startup_Panel_Window {
            get {
                return ResourceManager.GetString("Startup_Panel_Window", resourceCulture);
            }
        }
        
        public static string State_Province {
            get {
                return ResourceManager.GetString("State_Province", resourceCulture);
            }
        }
        
        public static string Station {
            get {
                return ResourceManager.GetString("Station", resourceCulture);
            }
        }
        
        public static string Station_Information {
            get {
                return ResourceManager.GetString("Station_Information", resourceCulture);
            }
        }
        
        public static string Stations {
            get {
                return ResourceManager.GetString("Stations", resourceCulture);
            }
        }
        
        public static string Status {
            get {
                return ResourceManager.GetString("Status", resourceCulture);
            }
        }
        
        public static string Status_Code {
            get {
                return ResourceManager.GetString("Status_Code", resourceCulture);
            }
        }
        
        public static string Status_Code_Name {
            get {
                return ResourceManager.GetString("Status_Code_Name", resourceCulture);
            }
        }
        
        public static string Stay_1_Arm {
            get {
                return ResourceManager.GetString("Stay_1_Arm", resourceCulture);
            }
        }
        
        public static string Stay_2_Arm {
            get {
                return ResourceManager.GetString("Stay_2_Arm", resourceCulture);
            }
        }
        
        public static string Stop {
            get {
                return ResourceManager.GetString("Stop", resourceCulture);
            }
        }
        
        public static string Store_Room {
            get {
                return ResourceManager.GetString("Store_Room", resourceCulture);
            }
        }
        
        public static string Stream_Name {
            get {
                return ResourceManager.GetString("Stream_Name", resourceCulture);
            }
        }
        
        public static string Street {
            get {
                return ResourceManager.GetString("Street", resourceCulture);
            }
        }
        
        public static string Strike {
            get {
                return ResourceManager.GetString("Strike", resourceCulture);
            }
        }
        
        public static string Strike_Follower_Delay {
            get {
                return ResourceManager.GetString("Strike_Follower_Delay", resourceCulture);
            }
        }
        
        public static string Strike_Follower_Pulse {
            get {
                return ResourceManager.GetString("Strike_Follower_Pulse", resourceCulture);
            }
        }
        
        public static string Strike_Follower_Pulse_Tooltip {
            get {
                return ResourceManager.GetString("Strike_Follower_Pulse_Tooltip", resourceCulture);
            }
        }
        
        public static string Strike_Follower_Tooltip {
            get {
                return ResourceManager.GetString("Strike_Follower_Tooltip", resourceCulture);
            }
        }
        
        public static string Strike_for {
            get {
                return ResourceManager.GetString("Strike_for", resourceCulture);
            }
        }
        
        public static string Strike_Mode {
            get {
                return ResourceManager.GetString("Strike_Mode", resourceCulture);
            }
        }
        
        public static string Strong {
            get {
                return ResourceManager.GetString("Strong", resourceCulture);
            }
        }
        
        public static string Subject {
            get {
                return ResourceManager.GetString("Subject", resourceCulture);
            }
        }
        
        public static string Subject_Line_Template {
            get {
                return ResourceManager.GetString("Subject_Line_Template", resourceCulture);
            }
        }
        
        public static string Subscribe {
            get {
                return ResourceManager.GetString("Subscribe", resourceCulture);
            }
        }
        
        public static string Sunday {
            get {
                return ResourceManager.GetString("Sunday", resourceCulture);
            }
        }
        
        public static string SundayTotal {
            get {
                return ResourceManager.GetString("SundayTotal", resourceCulture);
            }
        }
        
        public static string Supervised_F2F {
            get {
                return ResourceManager.GetString("Supervised_F2F", resourceCulture);
            }
        }
        
        public static string Supervised_F2F_Inputs_At_Reader {
            get {
                return ResourceManager.GetString("Supervised_F2F_Inputs_At_Reader", resourceCulture);
            }
        }
        
        public static string Surname {
            get {
                return ResourceManager.GetString("Surname", resourceCulture);
            }
        }
        
        public static string Suspended {
            get {
                return ResourceManager.GetString("Suspended", resourceCulture);
            }
        }
        
        public static string Suspended_Busy {
            get {
                return ResourceManager.GetString("Suspended_Busy", resourceCulture);
            }
        }
        
        public static string Suspended_Low_Battery {
            get {
                return ResourceManager.GetString("Suspended_Low_Battery", resourceCulture);
            }
        }
        
        public static string Switch_To_Floors_View {
            get {
                return ResourceManager.GetString("Switch_To_Floors_View", resourceCulture);
            }
        }
        
        public static string Switch_To_Readers_View {
            get {
                return ResourceManager.GetString("Switch_To_Readers_View", resourceCulture);
            }
        }
        
        public static string Sync {
            get {
                return ResourceManager.GetString("Sync", resourceCulture);
            }
        }
        
        public static string Sync_Access_Levels {
            get {
                return ResourceManager.GetString("Sync_Access_Levels", resourceCulture);
            }
        }
        
        public static string Sync_Access_Levels_for {
            get {
                return ResourceManager.GetString("Sync_Access_Levels_for", resourceCulture);
            }
        }
        
        public static string Sync_All {
            get {
                return ResourceManager.GetString("Sync_All", resourceCulture);
            }
        }
        
        public static string Sync_and_Close {
            get {
                return ResourceManager.GetString("Sync_and_Close", resourceCulture);
            }
        }
        
        public static string Sync_Home_Address {
            get {
                return ResourceManager.GetString("Sync_Home_Address", resourceCulture);
            }
        }
        
        public static string Synced {
            get {
                return ResourceManager.GetString("Synced", resourceCulture);
            }
        }
        
        public static string Syncing {
            get {
                return ResourceManager.GetString("Syncing", resourceCulture);
            }
        }
        
        public static string System {
            get {
                return ResourceManager.GetString("System", resourceCulture);
            }
        }
        
        public static string System_Fault_Foreign_Voltage {
            get {
                return ResourceManager.GetString("System_Fault_Foreign_Voltage", resourceCulture);
            }
        }
        
        public static string System_Fault_Ground_Fault {
            get {
                return ResourceManager.GetString("System_Fault_Ground_Fault", resourceCulture);
            }
        }
        
        public static string System_Fault_Shorted_Circuit {
            get {
                return ResourceManager.GetString("System_Fault_Shorted_Circuit", resourceCulture);
            }
        }
        
        public static string System_Inactive_Normal_State {
            get {
                return ResourceManager.GetString("System_Inactive_Normal_State", resourceCulture);
            }
        }
        
        public static string System_Information {
            get {
                return ResourceManager.GetString("System_Information", resourceCulture);
            }
        }
        
        public static string System_is_now_is_lock_down_Press_the_Online_Mode_button_to_resume_normal_operation_and_return_doors_to_their_online_operation_mode {
            get {
                return ResourceManager.GetString("System_is_now_is_lock_down_Press_the_Online_Mode_button_to_resume_normal_operation_" +
                        "and_return_doors_to_their_online_operation_mode", resourceCulture);
            }
        }
        
        public static string Tags {
            get {
                return ResourceManager.GetString("Tags", resourceCulture);
            }
        }
        
        public static string Tags_for {
            get {
                return ResourceManager.GetString("Tags_for", resourceCulture);
            }
        }
        
        public static string Take_Ownership {
            get {
                return ResourceManager.GetString("Take_Ownership", resourceCulture);
            }
        }
        
        public static string Take_Snapshot {
            get {
                return ResourceManager.GetString("Take_Snapshot", resourceCulture);
            }
        }
        
        public static string Take_snapshot_failed {
            get {
                return ResourceManager.GetString("Take_snapshot_failed", resourceCulture);
            }
        }
        
        public static string Tamper {
            get {
                return ResourceManager.GetString("Tamper", resourceCulture);
            }
        }
        
        public static string Tamper_Alarm {
            get {
                return ResourceManager.GetString("Tamper_Alarm", resourceCulture);
            }
        }
        
        public static string Tampered {
            get {
                return ResourceManager.GetString("Tampered", resourceCulture);
            }
        }
        
        public static string Target_Baud_Rate {
            get {
                return ResourceManager.GetString("Target_Baud_Rate", resourceCulture);
            }
        }
        
        public static string Target_Cardholder {
            get {
                return ResourceManager.GetString("Target_Cardholder", resourceCulture);
            }
        }
        
        public static string Target_Instance {
            get {
                return ResourceManager.GetString("Target_Instance", resourceCulture);
            }
        }
        
        public static string Target_Interaction {
            get {
                return ResourceManager.GetString("Target_Interaction", resourceCulture);
            }
        }
        
        public static string Task_Next_Runs_on {
            get {
                return ResourceManager.GetString("Task_Next_Runs_on", resourceCulture);
            }
        }
        
        public static string Task_runs {
            get {
                return ResourceManager.GetString("Task_runs", resourceCulture);
            }
        }
        
        public static string Task_Settings {
            get {
                return ResourceManager.GetString("Task_Settings", resourceCulture);
            }
        }
        
        public static string Template {
            get {
                return ResourceManager.GetString("Template", resourceCulture);
            }
        }
        
        public static string Template_Information {
            get {
                return ResourceManager.GetString("Template_Information", resourceCulture);
            }
        }
        
        public static string Temporary_Reader_Mode {
            get {
                return ResourceManager.GetString("Temporary_Reader_Mode", resourceCulture);
            }
        }
        
        public static string Terminal_Id {
            get {
                return ResourceManager.GetString("Terminal_Id", resourceCulture);
            }
        }
        
        public static string Terms {
            get {
                return ResourceManager.GetString("Terms", resourceCulture);
            }
        }
        
        public static string Test_Report {
            get {
                return ResourceManager.GetString("Test_Report", resourceCulture);
            }
        }
        
        public static string Text {
            get {
                return ResourceManager.GetString("Text", resourceCulture);
            }
        }
        
        public static string Text_Alignment {
            get {
                return ResourceManager.GetString("Text_Alignment", resourceCulture);
            }
        }
        
        public static string Text_Box {
            get {
                return ResourceManager.GetString("Text_Box", resourceCulture);
            }
        }
        
        public static string Text_Height {
            get {
                return ResourceManager.GetString("Text_Height", resourceCulture);
            }
        }
        
        public static string Text_Message {
            get {
                return ResourceManager.GetString("Text_Message", resourceCulture);
            }
        }
        
        public static string Text_Message_Template {
            get {
                return ResourceManager.GetString("Text_Message_Template", resourceCulture);
            }
        }
        
        public static string Text_Message_Templates {
            get {
                return ResourceManager.GetString("Text_Message_Templates", resourceCulture);
            }
        }
        
        public static string Text_Opacity {
            get {
                return ResourceManager.GetString("Text_Opacity", resourceCulture);
            }
        }
        
        public static string Text_Overline {
            get {
                return ResourceManager.GetString("Text_Overline", resourceCulture);
            }
        }
        
        public static string Text_Strikethrough {
            get {
                return ResourceManager.GetString("Text_Strikethrough", resourceCulture);
            }
        }
        
        public static string Text_Underline {
            get {
                return ResourceManager.GetString("Text_Underline", resourceCulture);
            }
        }
        
        public static string Text_Uppercase {
            get {
                return ResourceManager.GetString("Text_Uppercase", resourceCulture);
            }
        }
        
        public static string Text_VerticalAlignment {
            get {
                return ResourceManager.GetString("Text_VerticalAlignment", resourceCulture);
            }
        }
        
        public static string Text_Width {
            get {
                return ResourceManager.GetString("Text_Width", resourceCulture);
            }
        }
        
        public static string Text_Wrapping {
            get {
                return ResourceManager.GetString("Text_Wrapping", resourceCulture);
            }
        }
        
        public static string TextBox {
            get {
                return ResourceManager.GetString("TextBox", resourceCulture);
            }
        }
        
        public static string the {
            get {
                return ResourceManager.GetString("the", resourceCulture);
            }
        }
        
        public static string The_access_level_selected_will_be_used_for_the_lock_down_reset_doors_button {
            get {
                return ResourceManager.GetString("The_access_level_selected_will_be_used_for_the_lock_down_reset_doors_button", resourceCulture);
            }
        }
        
        public static string The_account_for_this_user_has_been_deleted_You_will_now_be_logged_out {
            get {
                return ResourceManager.GetString("The_account_for_this_user_has_been_deleted_You_will_now_be_logged_out", resourceCulture);
            }
        }
        
        public static string The_alarm_action_will_not_execute_if_the_gap_between_the_time_of_the_event_and_the_time_of_processing_is_greater_than_the_Grace_Period {
            get {
                return ResourceManager.GetString("The_alarm_action_will_not_execute_if_the_gap_between_the_time_of_the_event_and_the_" +
                        "time_of_processing_is_greater_than_the_Grace_Period", resourceCulture);
            }
        }
        
        public static string The_application_could_not_run_due_to_an_environment_error {
            get {
                return ResourceManager.GetString("The_application_could_not_run_due_to_an_environment_error", resourceCulture);
            }
        }
        
        public static string The_Base64_Encoded_certificate_Info_IDP {
            get {
                return ResourceManager.GetString("The_Base64_Encoded_certificate_Info_IDP", resourceCulture);
            }
        }
        
        public static string The_Base64_Encoded_certificate_Info_SP {
            get {
                return ResourceManager.GetString("The_Base64_Encoded_certificate_Info_SP", resourceCulture);
            }
        }
        
        public static string The_card_expiration_cannot_occur_before_the_activation {
            get {
                return ResourceManager.GetString("The_card_expiration_cannot_occur_before_the_activation", resourceCulture);
            }
        }
        
        public static string The_dates_for_holidays_that_fall_on_weekends_will_be_changed_to_the_observance_policy_selected_by_the_user {
            get {
                return ResourceManager.GetString("The_dates_for_holidays_that_fall_on_weekends_will_be_changed_to_the_observance_policy" +
                        "_selected_by_the_user", resourceCulture);
            }
        }
        
        public static string The_following_associations_will_no_longer_function_correctly_if_you_delete_this_schedule_Are_you_sure_you_want_to_delete {
            get {
                return ResourceManager.GetString("The_following_associations_will_no_longer_function_correctly_if_you_delete_this_sche" +
                        "dule_Are_you_sure_you_want_to_delete", resourceCulture);
            }
        }
        
        public static string The_following_features_are_already_licensed_and_cannot_be_displayed {
            get {
                return ResourceManager.GetString("The_following_features_are_already_licensed_and_cannot_be_displayed", resourceCulture);
            }
        }
        
        public static string The_following_peripherals_have_not_be_added_because_their_addresses_are_already_in_use {
            get {
                return ResourceManager.GetString("The_following_peripherals_have_not_be_added_because_their_addresses_are_already_in_" +
                        "use", resourceCulture);
            }
        }
        
        public static string The_holiday_End_date_cannot_occur_before_the_start_date {
            get {
                return ResourceManager.GetString("The_holiday_End_date_cannot_occur_before_the_start_date", resourceCulture);
            }
        }
        
        public static string The_holiday_start_date_cannot_occur_before_the_end_date {
            get {
                return ResourceManager.GetString("The_holiday_start_date_cannot_occur_before_the_end_date", resourceCulture);
            }
        }
        
        public static string The_IDP_Configuration_provided_was_not_recognized {
            get {
                return ResourceManager.GetString("The_IDP_Configuration_provided_was_not_recognized", resourceCulture);
            }
        }
        
        public static string The_IDP_connection_token_could_not_be_found {
            get {
                return ResourceManager.GetString("The_IDP_connection_token_could_not_be_found", resourceCulture);
            }
        }
        
        public static string The_instance_origin_is_the_original_instance_where_the_holiday_was_first_created {
            get {
                return ResourceManager.GetString("The_instance_origin_is_the_original_instance_where_the_holiday_was_first_created", resourceCulture);
            }
        }
        
        public static string The_Ip_Address_is_In_Use {
            get {
                return ResourceManager.GetString("The_Ip_Address_is_In_Use", resourceCulture);
            }
        }
        
        public static string The_maximum_number_of_occupants_in_this_area {
            get {
                return ResourceManager.GetString("The_maximum_number_of_occupants_in_this_area", resourceCulture);
            }
        }
        
        public static string The_object_you_are_trying_to_open_has_been_deleted {
            get {
                return ResourceManager.GetString("The_object_you_are_trying_to_open_has_been_deleted", resourceCulture);
            }
        }
        
        public static string The_Offline_Access_Method_is_the_entry_method_for_when_the_downstream_is_not_connected_to_the_controller {
            get {
                return ResourceManager.GetString("The_Offline_Access_Method_is_the_entry_method_for_when_the_downstream_is_not_connecte" +
                        "d_to_the_controller", resourceCulture);
            }
        }
        
        public static string The_option_add_remove_is_currently_selected_and_some_people_may_have_access_levels_removed_Would_you_like_to_continue {
            get {
                return ResourceManager.GetString("The_option_add_remove_is_currently_selected_and_some_people_may_have_access_levels_r" +
                        "emoved_Would_you_like_to_continue", resourceCulture);
            }
        }
        
        public static string The_output_will_be_activated_by_the_assigned_schedule {
            get {
                return ResourceManager.GetString("The_output_will_be_activated_by_the_assigned_schedule", resourceCulture);
            }
        }
        
        public static string The_provided_token_is_invalid_or_expired_please_check_your_SSO__configuration {
            get {
                return ResourceManager.GetString("The_provided_token_is_invalid_or_expired_please_check_your_SSO_ configuration", resourceCulture);
            }
        }
        
        public static string The_seconds_after_the_event_occured_on {
            get {
                return ResourceManager.GetString("The_seconds_after_the_event_occured_on", resourceCulture);
            }
        }
        
        public static string The_seconds_before_the_event_occured_on {
            get {
                return ResourceManager.GetString("The_seconds_before_the_event_occured_on", resourceCulture);
            }
        }
        
        public static string The_selected_person_already_has_an_assigned_user {
            get {
                return ResourceManager.GetString("The_selected_person_already_has_an_assigned_user", resourceCulture);
            }
        }
        
        public static string The_URL_provided_is_invalid_or_malformed {
            get {
                return ResourceManager.GetString("The_URL_provided_is_invalid_or_malformed", resourceCulture);
            }
        }
        
        public static string The_User_Is_Already_Attached_to_a_Person {
            get {
                return ResourceManager.GetString("The_User_Is_Already_Attached_to_a_Person", resourceCulture);
            }
        }
        
        public static string The_User_Is_Attached_to_a_Person {
            get {
                return ResourceManager.GetString("The_User_Is_Attached_to_a_Person", resourceCulture);
            }
        }
        
        public static string The_username_or_password_is_incorrect {
            get {
                return ResourceManager.GetString("The_username_or_password_is_incorrect", resourceCulture);
            }
        }
        
        public static string The_value_entered_does_not_appear_to_be_a_valid_ip_address {
            get {
                return ResourceManager.GetString("The_value_entered_does_not_appear_to_be_a_valid_ip_address", resourceCulture);
            }
        }
        
        public static string The_value_entered_does_not_appear_to_be_a_valid_mac_address {
            get {
                return ResourceManager.GetString("The_value_entered_does_not_appear_to_be_a_valid_mac_address", resourceCulture);
            }
        }
        
        public static string The_value_entered_must_be_in_the_base64_format {
            get {
                return ResourceManager.GetString("The_value_entered_must_be_in_the_base64_format", resourceCulture);
            }
        }
        
        public static string The_value_set_here_will_be_subtracted_from_the_daily_total {
            get {
                return ResourceManager.GetString("The_value_set_here_will_be_subtracted_from_the_daily_total", resourceCulture);
            }
        }
        
        public static string Theme {
            get {
                return ResourceManager.GetString("Theme", resourceCulture);
            }
        }
        
        public static string There_Are_Not {
            get {
                return ResourceManager.GetString("There_Are_Not", resourceCulture);
            }
        }
        
        public static string Thin {
            get {
                return ResourceManager.GetString("Thin", resourceCulture);
            }
        }
        
        public static string This {
            get {
                return ResourceManager.GetString("This", resourceCulture);
            }
        }
        
        public static string This_action_will_remove_the_Saml_Identity_Provider_configuration_doing_so_may_cause_problems_for_some_users {
            get {
                return ResourceManager.GetString("This_action_will_remove_the_Saml_Identity_Provider_configuration_doing_so_may_cause_" +
                        "problems_for_some_users", resourceCulture);
            }
        }
        
        public static string This_action_will_remove_the_Saml_Service_Provider_configuration_doing_so_may_cause_problems_for_other_configurations {
            get {
                return ResourceManager.GetString("This_action_will_remove_the_Saml_Service_Provider_configuration_doing_so_may_cause_p" +
                        "roblems_for_other_configurations", resourceCulture);
            }
        }
        
        public static string This_card_is_already_assigned_to {
            get {
                return ResourceManager.GetString("This_card_is_already_assigned_to", resourceCulture);
            }
        }
        
        public static string This_Column_Indicates_The_Instance_That_Manages_This_Date {
            get {
                return ResourceManager.GetString("This_Column_Indicates_The_Instance_That_Manages_This_Date", resourceCulture);
            }
        }
        
        public static string This_field_displays_values_in {
            get {
                return ResourceManager.GetString("This_field_displays_values_in", resourceCulture);
            }
        }
    }
}
