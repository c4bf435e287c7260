namespace Lanmerel.Keep.Windows.Properties {
    public partial class Resources {
        
        public static string Dir_Sync {
            get {
                return ResourceManager.GetString("Dir_Sync", resourceCulture);
            }
        }

        public static string Dir_Sync_Tool_Tip {
            get {
                return ResourceManager.GetString("Dir_Sync_Tool_Tip", resourceCulture);
            }
        }

        public static string Directory_Number {
            get {
                return ResourceManager.GetString("Directory_Number", resourceCulture);
            }
        }

        public static string Directory_Number_Tooltip {
            get {
                return ResourceManager.GetString("Directory_Number_Tooltip", resourceCulture);
            }
        }

        public static string Disable {
            get {
                return ResourceManager.GetString("Disable", resourceCulture);
            }
        }

        public static string Disable_Controller {
            get {
                return ResourceManager.GetString("Disable_Controller", resourceCulture);
            }
        }

        public static string Disable_Edit {
            get {
                return ResourceManager.GetString("Disable_Edit", resourceCulture);
            }
        }

        public static string Disable_VAR_Info {
            get {
                return ResourceManager.GetString("Disable_VAR_Info", resourceCulture);
            }
        }

        public static string Disabled {
            get {
                return ResourceManager.GetString("Disabled", resourceCulture);
            }
        }

        public static string Disabled_Instance_Message {
            get {
                return ResourceManager.GetString("Disabled_Instance_Message", resourceCulture);
            }
        }
        
        public static string Disarm {
            get {
                return ResourceManager.GetString("Disarm", resourceCulture);
            }
        }
        
        public static string Discard {
            get {
                return ResourceManager.GetString("Discard", resourceCulture);
            }
        }

        public static string Disconnect_Timeout {
            get {
                return ResourceManager.GetString("Disconnect_Timeout", resourceCulture);
            }
        }

        public static string Disconnect_Timeout_Seconds {
            get {
                return ResourceManager.GetString("Disconnect_Timeout_Seconds", resourceCulture);
            }
        }

        public static string Dispatch_IP {
            get {
                return ResourceManager.GetString("Dispatch_IP", resourceCulture);
            }
        }

        public static string Dispatch_System {
            get {
                return ResourceManager.GetString("Dispatch_System", resourceCulture);
            }
        }

        public static string Display_As {
            get {
                return ResourceManager.GetString("Display_As", resourceCulture);
            }
        }

        public static string Display_Brightness {
            get {
                return ResourceManager.GetString("Display_Brightness", resourceCulture);
            }
        }

        public static string Display_Card_Number {
            get {
                return ResourceManager.GetString("Display_Card_Number", resourceCulture);
            }
        }

        public static string Display_card_number_must_be_numeric {
            get {
                return ResourceManager.GetString("Display_card_number_must_be_numeric", resourceCulture);
            }
        }

        public static string Display_Mode {
            get {
                return ResourceManager.GetString("Display_Mode", resourceCulture);
            }
        }

        public static string Display_Name {
            get {
                return ResourceManager.GetString("Display_Name", resourceCulture);
            }
        }

        public static string Display_Photo {
            get {
                return ResourceManager.GetString("Display_Photo", resourceCulture);
            }
        }

        public static string Display_Text {
            get {
                return ResourceManager.GetString("Display_Text", resourceCulture);
            }
        }

        public static string Do_not_force_password_change {
            get {
                return ResourceManager.GetString("Do_not_force_password_change", resourceCulture);
            }
        }

        public static string Do_not_use_strike {
            get {
                return ResourceManager.GetString("Do_not_use_strike", resourceCulture);
            }
        }

        public static string do_you_wish_to_continue {
            get {
                return ResourceManager.GetString("do_you_wish_to_continue", resourceCulture);
            }
        }

        public static string Document {
            get {
                return ResourceManager.GetString("Document", resourceCulture);
            }
        }

        public static string Document_Name {
            get {
                return ResourceManager.GetString("Document_Name", resourceCulture);
            }
        }

        public static string document_while_trying_to_execute {
            get {
                return ResourceManager.GetString("document_while_trying_to_execute", resourceCulture);
            }
        }

        public static string does_not_have_any_outstanding_mobile_invitations {
            get {
                return ResourceManager.GetString("does_not_have_any_outstanding_mobile_invitations", resourceCulture);
            }
        }

        public static string Dont_show_this_message_again {
            get {
                return ResourceManager.GetString("Dont_show_this_message_again", resourceCulture);
            }
        }

        public static string Door {
            get {
                return ResourceManager.GetString("Door", resourceCulture);
            }
        }

        public static string Door_Close_Debounce_Time {
            get {
                return ResourceManager.GetString("Door_Close_Debounce_Time", resourceCulture);
            }
        }

        public static string Door_Contact {
            get {
                return ResourceManager.GetString("Door_Contact", resourceCulture);
            }
        }

        public static string Door_Contact_Faulted {
            get {
                return ResourceManager.GetString("Door_Contact_Faulted", resourceCulture);
            }
        }

        public static string Door_Contact_for {
            get {
                return ResourceManager.GetString("Door_Contact_for", resourceCulture);
            }
        }

        public static string Door_Contact_Status_Only {
            get {
                return ResourceManager.GetString("Door_Contact_Status_Only", resourceCulture);
            }
        }

        public static string Door_Forced {
            get {
                return ResourceManager.GetString("Door_Forced", resourceCulture);
            }
        }

        public static string Door_Forced_Open {
            get {
                return ResourceManager.GetString("Door_Forced_Open", resourceCulture);
            }
        }

        public static string Door_Groups {
            get {
                return ResourceManager.GetString("Door_Groups", resourceCulture);
            }
        }

        public static string Door_Held_Open {
            get {
                return ResourceManager.GetString("Door_Held_Open", resourceCulture);
            }
        }

        public static string Door_Held_Time {
            get {
                return ResourceManager.GetString("Door_Held_Time", resourceCulture);
            }
        }

        public static string Door_held_time_cannot_be_greater_than_32767 {
            get {
                return ResourceManager.GetString("Door_held_time_cannot_be_greater_than_32767", resourceCulture);
            }
        }

        public static string Door_Number {
            get {
                return ResourceManager.GetString("Door_Number", resourceCulture);
            }
        }

        public static string Door_Open {
            get {
                return ResourceManager.GetString("Door_Open", resourceCulture);
            }
        }

        public static string Door_Open_Grace_Time {
            get {
                return ResourceManager.GetString("Door_Open_Grace_Time", resourceCulture);
            }
        }

        public static string Door_Pre_Held_Time {
            get {
                return ResourceManager.GetString("Door_Pre_Held_Time", resourceCulture);
            }
        }

        public static string Door_pre_held_time_cannot_be_equal_to_or_greater_than_door_held_time {
            get {
                return ResourceManager.GetString("Door_pre_held_time_cannot_be_equal_to_or_greater_than_door_held_time", resourceCulture);
            }
        }

        public static string Door_Relay_Time {
            get {
                return ResourceManager.GetString("Door_Relay_Time", resourceCulture);
            }
        }

        public static string Door_Settings {
            get {
                return ResourceManager.GetString("Door_Settings", resourceCulture);
            }
        }

        public static string Door_Strike_Relay_Duration_Milliseconds {
            get {
                return ResourceManager.GetString("Door_Strike_Relay_Duration_Milliseconds", resourceCulture);
            }
        }

        public static string Door_Strike_Relay_Duration_Milliseconds_Tip {
            get {
                return ResourceManager.GetString("Door_Strike_Relay_Duration_Milliseconds_Tip", resourceCulture);
            }
        }

        public static string Door_Unlock_Grace_Time {
            get {
                return ResourceManager.GetString("Door_Unlock_Grace_Time", resourceCulture);
            }
        }

        public static string Doors {
            get {
                return ResourceManager.GetString("Doors", resourceCulture);
            }
        }

        public static string Dop_ID {
            get {
                return ResourceManager.GetString("Dop_ID", resourceCulture);
            }
        }

        public static string DopDF_DopDFD {
            get {
                return ResourceManager.GetString("DopDF_DopDFD", resourceCulture);
            }
        }

        public static string DopDR_DopDRD {
            get {
                return ResourceManager.GetString("DopDR_DopDRD", resourceCulture);
            }
        }

        public static string DopSF_DopSFD {
            get {
                return ResourceManager.GetString("DopSF_DopSFD", resourceCulture);
            }
        }

        public static string DopSR_DopSRD {
            get {
                return ResourceManager.GetString("DopSR_DopSRD", resourceCulture);
            }
        }

        public static string Double_Tap_Unlock_Online {
            get {
                return ResourceManager.GetString("Double_Tap_Unlock_Online", resourceCulture);
            }
        }

        public static string Double_Tap_With_Rest {
            get {
                return ResourceManager.GetString("Double_Tap_With_Rest", resourceCulture);
            }
        }

        public static string Download_Current_Layout_Example {
            get {
                return ResourceManager.GetString("Download_Current_Layout_Example", resourceCulture);
            }
        }

        public static string Download_Default_Example {
            get {
                return ResourceManager.GetString("Download_Default_Example", resourceCulture);
            }
        }

        public static string Download_Example {
            get {
                return ResourceManager.GetString("Download_Example", resourceCulture);
            }
        }

        public static string Download_failed_Please_try_again {
            get {
                return ResourceManager.GetString("Download_failed_Please_try_again", resourceCulture);
            }
        }

        public static string Download_Progress {
            get {
                return ResourceManager.GetString("Download_Progress", resourceCulture);
            }
        }

        public static string Download_Video_Player {
            get {
                return ResourceManager.GetString("Download_Video_Player", resourceCulture);
            }
        }

        public static string Download_Video_Plugins {
            get {
                return ResourceManager.GetString("Download_Video_Plugins", resourceCulture);
            }
        }

        public static string Downstream {
            get {
                return ResourceManager.GetString("Downstream", resourceCulture);
            }
        }

        public static string Downstream_Address_Error {
            get {
                return ResourceManager.GetString("Downstream_Address_Error", resourceCulture);
            }
        }

        public static string Downstream_Available_Error {
            get {
                return ResourceManager.GetString("Downstream_Available_Error", resourceCulture);
            }
        }

        public static string Downstream_cannot_support_any_additional_inputs {
            get {
                return ResourceManager.GetString("Downstream_cannot_support_any_additional_inputs", resourceCulture);
            }
        }

        public static string Downstream_cannot_support_any_additional_outputs {
            get {
                return ResourceManager.GetString("Downstream_cannot_support_any_additional_outputs", resourceCulture);
            }
        }

        public static string Downstream_cannot_support_any_additional_readers {
            get {
                return ResourceManager.GetString("Downstream_cannot_support_any_additional_readers", resourceCulture);
            }
        }

        public static string Downstream_Deleted {
            get {
                return ResourceManager.GetString("Downstream_Deleted", resourceCulture);
            }
        }

        public static string Downstream_Full {
            get {
                return ResourceManager.GetString("Downstream_Full", resourceCulture);
            }
        }

        public static string Downstreams {
            get {
                return ResourceManager.GetString("Downstreams", resourceCulture);
            }
        }

        public static string Downstreams_List_Report {
            get {
                return ResourceManager.GetString("Downstreams_List_Report", resourceCulture);
            }
        }

        public static string Drag_and_drop_people_from_the_People_List_for_bulk_entry {
            get {
                return ResourceManager.GetString("Drag_and_drop_people_from_the_People_List_for_bulk_entry", resourceCulture);
            }
        }

        public static string Drag_and_drop_readers_from_the_Hardware_Panel_for_bulk_entry {
            get {
                return ResourceManager.GetString("Drag_and_drop_readers_from_the_Hardware_Panel_for_bulk_entry", resourceCulture);
            }
        }

        public static string Dual_Auth_ToolTip {
            get {
                return ResourceManager.GetString("Dual_Auth_ToolTip", resourceCulture);
            }
        }

        public static string Dual_Authentication_Mode {
            get {
                return ResourceManager.GetString("Dual_Authentication_Mode", resourceCulture);
            }
        }

        public static string Dual_Authentication_Schedule {
            get {
                return ResourceManager.GetString("Dual_Authentication_Schedule", resourceCulture);
            }
        }

        public static string Dual_Authentication_Timeout {
            get {
                return ResourceManager.GetString("Dual_Authentication_Timeout", resourceCulture);
            }
        }

        public static string Duplicate_card_number {
            get {
                return ResourceManager.GetString("Duplicate_card_number", resourceCulture);
            }
        }

        public static string Duplicate_card_numbers_in_batch {
            get {
                return ResourceManager.GetString("Duplicate_card_numbers_in_batch", resourceCulture);
            }
        }

        public static string Duplicate_PIN_code {
            get {
                return ResourceManager.GetString("Duplicate_PIN_code", resourceCulture);
            }
        }

        public static string Duplicate_PIN_codes_in_batch {
            get {
                return ResourceManager.GetString("Duplicate_PIN_codes_in_batch", resourceCulture);
            }
        }

        public static string Duration {
            get {
                return ResourceManager.GetString("Duration", resourceCulture);
            }
        }

        public static string Duress_Mode {
            get {
                return ResourceManager.GetString("Duress_Mode", resourceCulture);
            }
        }

        public static string Duress_Mode_Description {
            get {
                return ResourceManager.GetString("Duress_Mode_Description", resourceCulture);
            }
        }

        public static string Easter_Monday {
            get {
                return ResourceManager.GetString("Easter_Monday", resourceCulture);
            }
        }

        public static string Easter_Sunday {
            get {
                return ResourceManager.GetString("Easter_Sunday", resourceCulture);
            }
        }

        public static string Edit {
            get {
                return ResourceManager.GetString("Edit", resourceCulture);
            }
        }

        public static string Edit_Configuration_Types {
            get {
                return ResourceManager.GetString("Edit_Configuration_Types", resourceCulture);
            }
        }

        public static string Edit_Floorplan {
            get {
                return ResourceManager.GetString("Edit_Floorplan", resourceCulture);
            }
        }

        public static string Edit_Floorplans {
            get {
                return ResourceManager.GetString("Edit_Floorplans", resourceCulture);
            }
        }

        public static string Edit_Floorplans_List_Report {
            get {
                return ResourceManager.GetString("Edit_Floorplans_List_Report", resourceCulture);
            }
        }

        public static string Edit_Holiday_Group_Names {
            get {
                return ResourceManager.GetString("Edit_Holiday_Group_Names", resourceCulture);
            }
        }

        public static string Edit_Icon {
            get {
                return ResourceManager.GetString("Edit_Icon", resourceCulture);
            }
        }

        public static string Edit_Reader_Links {
            get {
                return ResourceManager.GetString("Edit_Reader_Links", resourceCulture);
            }
        }

        public static string Editor {
            get {
                return ResourceManager.GetString("Editor", resourceCulture);
            }
        }

        public static string Elevator {
            get {
                return ResourceManager.GetString("Elevator", resourceCulture);
            }
        }

        public static string Elevator_Access {
            get {
                return ResourceManager.GetString("Elevator_Access", resourceCulture);
            }
        }

        public static string Elevator_Access_Level {
            get {
                return ResourceManager.GetString("Elevator_Access_Level", resourceCulture);
            }
        }

        public static string Elevator_Access_Level_Entries {
            get {
                return ResourceManager.GetString("Elevator_Access_Level_Entries", resourceCulture);
            }
        }

        public static string Elevator_Access_Levels {
            get {
                return ResourceManager.GetString("Elevator_Access_Levels", resourceCulture);
            }
        }

        public static string Elevator_Access_Levels_List_Report {
            get {
                return ResourceManager.GetString("Elevator_Access_Levels_List_Report", resourceCulture);
            }
        }

        public static string Elevator_Dispatch_Mode {
            get {
                return ResourceManager.GetString("Elevator_Dispatch_Mode", resourceCulture);
            }
        }

        public static string Elevator_Floor_Entries {
            get {
                return ResourceManager.GetString("Elevator_Floor_Entries", resourceCulture);
            }
        }

        public static string Elevator_Floor_Names_for {
            get {
                return ResourceManager.GetString("Elevator_Floor_Names_for", resourceCulture);
            }
        }

        public static string Elevator_Floor_Select {
            get {
                return ResourceManager.GetString("Elevator_Floor_Select", resourceCulture);
            }
        }

        public static string Elevator_Floor_Status {
            get {
                return ResourceManager.GetString("Elevator_Floor_Status", resourceCulture);
            }
        }

        public static string Elevator_Id {
            get {
                return ResourceManager.GetString("Elevator_Id", resourceCulture);
            }
        }

        public static string Elevator_Input_Downstream {
            get {
                return ResourceManager.GetString("Elevator_Input_Downstream", resourceCulture);
            }
        }

        public static string Elevator_Output_Downstream {
            get {
                return ResourceManager.GetString("Elevator_Output_Downstream", resourceCulture);
            }
        }

        public static string Elevator_Push_Button_Time {
            get {
                return ResourceManager.GetString("Elevator_Push_Button_Time", resourceCulture);
            }
        }

        public static string Elevator_Relay_Time {
            get {
                return ResourceManager.GetString("Elevator_Relay_Time", resourceCulture);
            }
        }

        public static string Elevator_Settings {
            get {
                return ResourceManager.GetString("Elevator_Settings", resourceCulture);
            }
        }

        public static string Elevator_Type {
            get {
                return ResourceManager.GetString("Elevator_Type", resourceCulture);
            }
        }

        public static string Elevators {
            get {
                return ResourceManager.GetString("Elevators", resourceCulture);
            }
        }

        public static string Email {
            get {
                return ResourceManager.GetString("Email", resourceCulture);
            }
        }

        public static string Email_Address {
            get {
                return ResourceManager.GetString("Email_Address", resourceCulture);
            }
        }

        public static string Email_Addresses {
            get {
                return ResourceManager.GetString("Email_Addresses", resourceCulture);
            }
        }

        public static string email_email_com {
            get {
                return ResourceManager.GetString("email_email_com", resourceCulture);
            }
        }

        public static string Email_Message_Template_Dialog_Tooltip {
            get {
                return ResourceManager.GetString("Email_Message_Template_Dialog_Tooltip", resourceCulture);
            }
        }

        public static string Email_SMS {
            get {
                return ResourceManager.GetString("Email_SMS", resourceCulture);
            }
        }

        public static string Email_Subject {
            get {
                return ResourceManager.GetString("Email_Subject", resourceCulture);
            }
        }

        public static string Email_Template {
            get {
                return ResourceManager.GetString("Email_Template", resourceCulture);
            }
        }

        public static string Email_Templates {
            get {
                return ResourceManager.GetString("Email_Templates", resourceCulture);
            }
        }

        public static string Enable {
            get {
                return ResourceManager.GetString("Enable", resourceCulture);
            }
        }

        public static string Enable_Active_Directory_Integration_Requires_Appliance {
            get {
                return ResourceManager.GetString("Enable_Active_Directory_Integration_Requires_Appliance", resourceCulture);
            }
        }

        public static string Enable_BACNet {
            get {
                return ResourceManager.GetString("Enable_BACNet", resourceCulture);
            }
        }

        public static string Enable_Badge_Design {
            get {
                return ResourceManager.GetString("Enable_Badge_Design", resourceCulture);
            }
        }

        public static string Enable_Badge_Design_and_Printing {
            get {
                return ResourceManager.GetString("Enable_Badge_Design_and_Printing", resourceCulture);
            }
        }

        public static string Enable_Beeper {
            get {
                return ResourceManager.GetString("Enable_Beeper", resourceCulture);
            }
        }

        public static string Enable_Cards {
            get {
                return ResourceManager.GetString("Enable_Cards", resourceCulture);
            }
        }

        public static string Enable_Cards_Tool_Tip {
            get {
                return ResourceManager.GetString("Enable_Cards_Tool_Tip", resourceCulture);
            }
        }

        public static string Enable_Custom_Forms {
            get {
                return ResourceManager.GetString("Enable_Custom_Forms", resourceCulture);
            }
        }

        public static string Enable_Door_Position_Audits {
            get {
                return ResourceManager.GetString("Enable_Door_Position_Audits", resourceCulture);
            }
        }

        public static string Enable_Hardware_Refresh {
            get {
                return ResourceManager.GetString("Enable_Hardware_Refresh", resourceCulture);
            }
        }

        public static string Enable_HID_Mobile_Credentials {
            get {
                return ResourceManager.GetString("Enable_HID_Mobile_Credentials", resourceCulture);
            }
        }

        public static string Enable_HID_Mobile_Credentials_Integration {
            get {
                return ResourceManager.GetString("Enable_HID_Mobile_Credentials_Integration", resourceCulture);
            }
        }

        public static string Enable_Host_Check_Before_Grant {
            get {
                return ResourceManager.GetString("Enable_Host_Check_Before_Grant", resourceCulture);
            }
        }

        public static string Enable_HTML5_Web_Access {
            get {
                return ResourceManager.GetString("Enable_HTML5_Web_Access", resourceCulture);
            }
        }

        public static string Enable_Keep_Alert_1000 {
            get {
                return ResourceManager.GetString("Enable_Keep_Alert_1000", resourceCulture);
            }
        }

        public static string Enable_Keep_Alert_SMS {
            get {
                return ResourceManager.GetString("Enable_Keep_Alert_SMS", resourceCulture);
            }
        }

        public static string Enable_Large_Encoded_Card_Number {
            get {
                return ResourceManager.GetString("Enable_Large_Encoded_Card_Number", resourceCulture);
            }
        }

        public static string Enable_LDAP_Integration {
            get {
                return ResourceManager.GetString("Enable_LDAP_Integration", resourceCulture);
            }
        }

        public static string Enable_Mobile_Access {
            get {
                return ResourceManager.GetString("Enable_Mobile_Access", resourceCulture);
            }
        }

        public static string Enable_Mobile_Access_iOS_and_Android_Support {
            get {
                return ResourceManager.GetString("Enable_Mobile_Access_iOS_and_Android_Support", resourceCulture);
            }
        }

        public static string Enable_Navigation {
            get {
                return ResourceManager.GetString("Enable_Navigation", resourceCulture);
            }
        }

        public static string Enable_Password_Policy {
            get {
                return ResourceManager.GetString("Enable_Password_Policy", resourceCulture);
            }
        }

        public static string Enable_Pin {
            get {
                return ResourceManager.GetString("Enable_Pin", resourceCulture);
            }
        }

        public static string Enable_Raw_Event_Data {
            get {
                return ResourceManager.GetString("Enable_Raw_Event_Data", resourceCulture);
            }
        }

        public static string Enable_SAML_Single_Sign_On {
            get {
                return ResourceManager.GetString("Enable_SAML_Single_Sign_On", resourceCulture);
            }
        }

        public static string Enable_Saml_SSO_Intergration {
            get {
                return ResourceManager.GetString("Enable_Saml_SSO_Intergration", resourceCulture);
            }
        }

        public static string Enable_Schindler_Integration {
            get {
                return ResourceManager.GetString("Enable_Schindler_Integration", resourceCulture);
            }
        }

        public static string Enable_Schindler_Integration_Requires_Appliance {
            get {
                return ResourceManager.GetString("Enable_Schindler_Integration_Requires_Appliance", resourceCulture);
            }
        }

        public static string Enable_Statistics {
            get {
                return ResourceManager.GetString("Enable_Statistics", resourceCulture);
            }
        }

        public static string Enable_to_Apply_Outside_Schedule {
            get {
                return ResourceManager.GetString("Enable_to_Apply_Outside_Schedule", resourceCulture);
            }
        }

        public static string Enable_Two_Factor_Authentication {
            get {
                return ResourceManager.GetString("Enable_Two_Factor_Authentication", resourceCulture);
            }
        }

        public static string Enable_Use_Count {
            get {
                return ResourceManager.GetString("Enable_Use_Count", resourceCulture);
            }
        }

        public static string Enable_VAR_Subscription {
            get {
                return ResourceManager.GetString("Enable_VAR_Subscription", resourceCulture);
            }
        }

        public static string Enable_Visitor_Management {
            get {
                return ResourceManager.GetString("Enable_Visitor_Management", resourceCulture);
            }
        }

        public static string Enable_Web_Access {
            get {
                return ResourceManager.GetString("Enable_Web_Access", resourceCulture);
            }
        }

        public static string Enabled {
            get {
                return ResourceManager.GetString("Enabled", resourceCulture);
            }
        }

        public static string Enabled_Add_Only {
            get {
                return ResourceManager.GetString("Enabled_Add_Only", resourceCulture);
            }
        }

        public static string Enabled_Cards {
            get {
                return ResourceManager.GetString("Enabled_Cards", resourceCulture);
            }
        }

        public static string Enabled_Door_Strike_Relay {
            get {
                return ResourceManager.GetString("Enabled_Door_Strike_Relay", resourceCulture);
            }
        }

        public static string Enabled_Wiegand_Controller_Output {
            get {
                return ResourceManager.GetString("Enabled_Wiegand_Controller_Output", resourceCulture);
            }
        }

        public static string Enabled_Wiegand_Reader_Input {
            get {
                return ResourceManager.GetString("Enabled_Wiegand_Reader_Input", resourceCulture);
            }
        }

        public static string Enables_Badge_Printing_and_Template_Designer_for_the_Instance {
            get {
                return ResourceManager.GetString("Enables_Badge_Printing_and_Template_Designer_for_the_Instance", resourceCulture);
            }
        }

        public static string Enables_Custom_Form_Design_and_Attributes_for_the_Instance {
            get {
                return ResourceManager.GetString("Enables_Custom_Form_Design_and_Attributes_for_the_Instance", resourceCulture);
            }
        }

        public static string Enables_Data_Retention_for_Instance {
            get {
                return ResourceManager.GetString("Enables_Data_Retention_for_Instance", resourceCulture);
            }
        }

        public static string Enables_HID_Mobile_Credentials_Intergration {
            get {
                return ResourceManager.GetString("Enables_HID_Mobile_Credentials_Intergration", resourceCulture);
            }
        }

        public static string Enables_Saml_SSO_Intergration {
            get {
                return ResourceManager.GetString("Enables_Saml_SSO_Intergration", resourceCulture);
            }
        }

        public static string Enables_Visitor_Management_functionality {
            get {
                return ResourceManager.GetString("Enables_Visitor_Management_functionality", resourceCulture);
            }
        }

        public static string Enabling_this_setting_Will_override_the_instance_wide_password_policy {
            get {
                return ResourceManager.GetString("Enabling_this_setting_Will_override_the_instance_wide_password_policy", resourceCulture);
            }
        }

        public static string Encoded_Card_Number {
            get {
                return ResourceManager.GetString("Encoded_Card_Number", resourceCulture);
            }
        }

        public static string Encoded_card_number_must_be_numeric {
            get {
                return ResourceManager.GetString("Encoded_card_number_must_be_numeric", resourceCulture);
            }
        }

        public static string Encoded_Cards {
            get {
                return ResourceManager.GetString("Encoded_Cards", resourceCulture);
            }
        }

        public static string Encoded_Certificate {
            get {
                return ResourceManager.GetString("Encoded_Certificate", resourceCulture);
            }
        }

        public static string End {
            get {
                return ResourceManager.GetString("End", resourceCulture);
            }
        }

        public static string End_Date {
            get {
                return ResourceManager.GetString("End_Date", resourceCulture);
            }
        }

        public static string End_date_cannot_be_in_the_past {
            get {
                return ResourceManager.GetString("End_date_cannot_be_in_the_past", resourceCulture);
            }
        }

        public static string End_Time {
            get {
                return ResourceManager.GetString("End_Time", resourceCulture);
            }
        }

        public static string End_time_cannot_be_greater_than_4_hours {
            get {
                return ResourceManager.GetString("End_time_cannot_be_greater_than_4_hours", resourceCulture);
            }
        }

        public static string End_User_License_Agreement_Could_Not_Be_Found {
            get {
                return ResourceManager.GetString("End_User_License_Agreement_Could_Not_Be_Found", resourceCulture);
            }
        }
        
        public static string End_Year {
            get {
                return ResourceManager.GetString("End_Year", resourceCulture);
            }
        }

        public static string Ending_At {
            get {
                return ResourceManager.GetString("Ending_At", resourceCulture);
            }
        }

        public static string Ending_On {
            get {
                return ResourceManager.GetString("Ending_On", resourceCulture);
            }
        }

        public static string Enforce_Bosch_Duress_Codes {
            get {
                return ResourceManager.GetString("Enforce_Bosch_Duress_Codes", resourceCulture);
            }
        }

        public static string Enforce_Bosch_Duress_Codes_Tooltip {
            get {
                return ResourceManager.GetString("Enforce_Bosch_Duress_Codes_Tooltip", resourceCulture);
            }
        }

        public static string Engage {
            get {
                return ResourceManager.GetString("Engage", resourceCulture);
            }
        }

        public static string Engage_Reader {
            get {
                return ResourceManager.GetString("Engage_Reader", resourceCulture);
            }
        }

        public static string Engage_Readers {
            get {
                return ResourceManager.GetString("Engage_Readers", resourceCulture);
            }
        }

        public static string Engage_Site {
            get {
                return ResourceManager.GetString("Engage_Site", resourceCulture);
            }
        }

        public static string English {
            get {
                return ResourceManager.GetString("English", resourceCulture);
            }
        }
        
        public static string Enroll {
            get {
                return ResourceManager.GetString("Enroll", resourceCulture);
            }
        }
        
        public static string Enrolled_And_Stranger_Monitoring {
            get {
                return ResourceManager.GetString("Enrolled_And_Stranger_Monitoring", resourceCulture);
            }
        }
        
        public static string Enrolled_Monitoring {
            get {
                return ResourceManager.GetString("Enrolled_Monitoring", resourceCulture);
            }
        }
        
        public static string Enrollment_Complete {
            get {
                return ResourceManager.GetString("Enrollment_Complete", resourceCulture);
            }
        }

        public static string Enter_Custom_Commands {
            get {
                return ResourceManager.GetString("Enter_Custom_Commands", resourceCulture);
            }
        }

        public static string Enterprise {
            get {
                return ResourceManager.GetString("Enterprise", resourceCulture);
            }
        }

        public static string Enterprise_Scope {
            get {
                return ResourceManager.GetString("Enterprise_Scope", resourceCulture);
            }
        }

        public static string EnterTimeValue {
            get {
                return ResourceManager.GetString("EnterTimeValue", resourceCulture);
            }
        }

        public static string Entry_and_Exit_Report {
            get {
                return ResourceManager.GetString("Entry_and_Exit_Report", resourceCulture);
            }
        }

        public static string Entry_Delay {
            get {
                return ResourceManager.GetString("Entry_Delay", resourceCulture);
            }
        }

        public static string Entry_Time {
            get {
                return ResourceManager.GetString("Entry_Time", resourceCulture);
            }
        }
        
        public static string Environment_Error {
            get {
                return ResourceManager.GetString("Environment_Error", resourceCulture);
            }
        }

        public static string Eof_Enabled {
            get {
                return ResourceManager.GetString("Eof_Enabled", resourceCulture);
            }
        }

        public static string EOL_Table {
            get {
                return ResourceManager.GetString("EOL_Table", resourceCulture);
            }
        }

        public static string Error {
            get {
                return ResourceManager.GetString("Error", resourceCulture);
            }
        }
        
        public static string Error_Logs {
            get {
                return ResourceManager.GetString("Error_Logs", resourceCulture);
            }
        }
        
        public static string Error_Occured_While_Printing {
            get {
                return ResourceManager.GetString("Error_Occured_While_Printing", resourceCulture);
            }
        }

        public static string Escort_Required {
            get {
                return ResourceManager.GetString("Escort_Required", resourceCulture);
            }
        }
        
        public static string Escort_Type {
            get {
                return ResourceManager.GetString("Escort_Type", resourceCulture);
            }
        }

        public static string EsGroup_Id {
            get {
                return ResourceManager.GetString("EsGroup_Id", resourceCulture);
            }
        }

        public static string Español {
            get {
                return ResourceManager.GetString("Español", resourceCulture);
            }
        }

        public static string Even_Parity_Bit_Length {
            get {
                return ResourceManager.GetString("Even_Parity_Bit_Length", resourceCulture);
            }
        }
    }
}
