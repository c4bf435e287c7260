namespace Lanmerel.Keep.Windows.Properties {
    using System;
    
    
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public partial class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Lanmerel.Keep.Windows.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }

        public static string Back_Border_Thickness {
            get {
                return ResourceManager.GetString("Back_Border_Thickness", resourceCulture);
            }
        }

        public static string Background {
            get {
                return ResourceManager.GetString("Background", resourceCulture);
            }
        }

        public static string Background_Color {
            get {
                return ResourceManager.GetString("Background_Color", resourceCulture);
            }
        }

        public static string BackLight_Compensation_Level {
            get {
                return ResourceManager.GetString("BackLight_Compensation_Level", resourceCulture);
            }
        }

        public static string BACNet_Port {
            get {
                return ResourceManager.GetString("BACNet_Port", resourceCulture);
            }
        }

        public static string Badge {
            get {
                return ResourceManager.GetString("Badge", resourceCulture);
            }
        }

        public static string Badge_Design_and_Printing {
            get {
                return ResourceManager.GetString("Badge_Design_and_Printing", resourceCulture);
            }
        }

        public static string Badge_Designer {
            get {
                return ResourceManager.GetString("Badge_Designer", resourceCulture);
            }
        }

        public static string Badge_Preview {
            get {
                return ResourceManager.GetString("Badge_Preview", resourceCulture);
            }
        }

        public static string Badge_Printing {
            get {
                return ResourceManager.GetString("Badge_Printing", resourceCulture);
            }
        }

        public static string Badge_Side {
            get {
                return ResourceManager.GetString("Badge_Side", resourceCulture);
            }
        }

        public static string Badge_Type {
            get {
                return ResourceManager.GetString("Badge_Type", resourceCulture);
            }
        }

        public static string Badge_Type_Field {
            get {
                return ResourceManager.GetString("Badge_Type_Field", resourceCulture);
            }
        }

        public static string Badge_Type_Fields {
            get {
                return ResourceManager.GetString("Badge_Type_Fields", resourceCulture);
            }
        }

        public static string Badge_Type_Information {
            get {
                return ResourceManager.GetString("Badge_Type_Information", resourceCulture);
            }
        }

        public static string Badge_Type_Report {
            get {
                return ResourceManager.GetString("Badge_Type_Report", resourceCulture);
            }
        }

        public static string Badge_Types {
            get {
                return ResourceManager.GetString("Badge_Types", resourceCulture);
            }
        }

        public static string Badge_Types_List_Report {
            get {
                return ResourceManager.GetString("Badge_Types_List_Report", resourceCulture);
            }
        }

        public static string Badge_Unlock_Schedule {
            get {
                return ResourceManager.GetString("Badge_Unlock_Schedule", resourceCulture);
            }
        }

        public static string Badge_Unlock_ToolTip {
            get {
                return ResourceManager.GetString("Badge_Unlock_ToolTip", resourceCulture);
            }
        }

        public static string Badges_must_contain_content_before_printing {
            get {
                return ResourceManager.GetString("Badges_must_contain_content_before_printing", resourceCulture);
            }
        }

        public static string Banner_Horizontal_Alignment {
            get {
                return ResourceManager.GetString("Banner_Horizontal_Alignment", resourceCulture);
            }
        }

        public static string Banner_Image_Url {
            get {
                return ResourceManager.GetString("Banner_Image_Url", resourceCulture);
            }
        }

        public static string Barcode {
            get {
                return ResourceManager.GetString("Barcode", resourceCulture);
            }
        }

        public static string Base64_Encoded_Certificate {
            get {
                return ResourceManager.GetString("Base64_Encoded_Certificate", resourceCulture);
            }
        }

        public static string Batch {
            get {
                return ResourceManager.GetString("Batch", resourceCulture);
            }
        }

        public static string Batch_Assignment {
            get {
                return ResourceManager.GetString("Batch_Assignment", resourceCulture);
            }
        }

        public static string Batch_HW_confirm_action_body {
            get {
                return ResourceManager.GetString("Batch_HW_confirm_action_body", resourceCulture);
            }
        }

        public static string Batch_HW_confirm_action_caption {
            get {
                return ResourceManager.GetString("Batch_HW_confirm_action_caption", resourceCulture);
            }
        }

        public static string Batch_HW_confirm_note {
            get {
                return ResourceManager.GetString("Batch_HW_confirm_note", resourceCulture);
            }
        }

        public static string Batch_HW_results_body_review_logs {
            get {
                return ResourceManager.GetString("Batch_HW_results_body_review_logs", resourceCulture);
            }
        }

        public static string Batch_HW_results_caption_attempted_for {
            get {
                return ResourceManager.GetString("Batch_HW_results_caption_attempted_for", resourceCulture);
            }
        }

        public static string Batch_HW_results_fail {
            get {
                return ResourceManager.GetString("Batch_HW_results_fail", resourceCulture);
            }
        }

        public static string Batch_HW_results_sent {
            get {
                return ResourceManager.GetString("Batch_HW_results_sent", resourceCulture);
            }
        }

        public static string Batch_People {
            get {
                return ResourceManager.GetString("Batch_People", resourceCulture);
            }
        }

        public static string Batch_Timeout {
            get {
                return ResourceManager.GetString("Batch_Timeout", resourceCulture);
            }
        }

        public static string Battery {
            get {
                return ResourceManager.GetString("Battery", resourceCulture);
            }
        }

        public static string Battery_Faulted {
            get {
                return ResourceManager.GetString("Battery_Faulted", resourceCulture);
            }
        }

        public static string Battery_Level {
            get {
                return ResourceManager.GetString("Battery_Level", resourceCulture);
            }
        }

        public static string Battery_Low {
            get {
                return ResourceManager.GetString("Battery_Low", resourceCulture);
            }
        }

        public static string Baud_115200 {
            get {
                return ResourceManager.GetString("Baud_115200", resourceCulture);
            }
        }

        public static string Baud_19200 {
            get {
                return ResourceManager.GetString("Baud_19200", resourceCulture);
            }
        }

        public static string Baud_38400 {
            get {
                return ResourceManager.GetString("Baud_38400", resourceCulture);
            }
        }

        public static string Baud_9600 {
            get {
                return ResourceManager.GetString("Baud_9600", resourceCulture);
            }
        }

        public static string Baud_Rate {
            get {
                return ResourceManager.GetString("Baud_Rate", resourceCulture);
            }
        }

        public static string Beep_On_Reject {
            get {
                return ResourceManager.GetString("Beep_On_Reject", resourceCulture);
            }
        }

        public static string Beep_On_Rex {
            get {
                return ResourceManager.GetString("Beep_On_Rex", resourceCulture);
            }
        }

        public static string Beep_On_Tamper {
            get {
                return ResourceManager.GetString("Beep_On_Tamper", resourceCulture);
            }
        }

        public static string Beep_Settings {
            get {
                return ResourceManager.GetString("Beep_Settings", resourceCulture);
            }
        }

        public static string Beep_Type_On_Accept {
            get {
                return ResourceManager.GetString("Beep_Type_On_Accept", resourceCulture);
            }
        }

        public static string Behaviour {
            get {
                return ResourceManager.GetString("Behaviour", resourceCulture);
            }
        }

        public static string Bind_Path {
            get {
                return ResourceManager.GetString("Bind_Path", resourceCulture);
            }
        }

        public static string Bind_Path_Tool_Tip {
            get {
                return ResourceManager.GetString("Bind_Path_Tool_Tip", resourceCulture);
            }
        }

        public static string Bit_Length {
            get {
                return ResourceManager.GetString("Bit_Length", resourceCulture);
            }
        }

        public static string Black {
            get {
                return ResourceManager.GetString("Black", resourceCulture);
            }
        }

        public static string Blue {
            get {
                return ResourceManager.GetString("Blue", resourceCulture);
            }
        }

        public static string Boarding_Floor {
            get {
                return ResourceManager.GetString("Boarding_Floor", resourceCulture);
            }
        }

        public static string Boarding_Location {
            get {
                return ResourceManager.GetString("Boarding_Location", resourceCulture);
            }
        }

        public static string Bold {
            get {
                return ResourceManager.GetString("Bold", resourceCulture);
            }
        }

        public static string Border_Brush {
            get {
                return ResourceManager.GetString("Border_Brush", resourceCulture);
            }
        }

        public static string Border_Thickness {
            get {
                return ResourceManager.GetString("Border_Thickness", resourceCulture);
            }
        }

        public static string Bosch_Area {
            get {
                return ResourceManager.GetString("Bosch_Area", resourceCulture);
            }
        }

        public static string Bosch_Authority_Level {
            get {
                return ResourceManager.GetString("Bosch_Authority_Level", resourceCulture);
            }
        }

        public static string Bosch_Device {
            get {
                return ResourceManager.GetString("Bosch_Device", resourceCulture);
            }
        }

        public static string Bosch_Door {
            get {
                return ResourceManager.GetString("Bosch_Door", resourceCulture);
            }
        }

        public static string Bosch_Output {
            get {
                return ResourceManager.GetString("Bosch_Output", resourceCulture);
            }
        }

        public static string Bosch_Panel {
            get {
                return ResourceManager.GetString("Bosch_Panel", resourceCulture);
            }
        }

        public static string Bosch_Point {
            get {
                return ResourceManager.GetString("Bosch_Point", resourceCulture);
            }
        }

        public static string Bosch_Service {
            get {
                return ResourceManager.GetString("Bosch_Service", resourceCulture);
            }
        }

        public static string Bosch_Services {
            get {
                return ResourceManager.GetString("Bosch_Services", resourceCulture);
            }
        }

        public static string Bosch_Services_List_Report {
            get {
                return ResourceManager.GetString("Bosch_Services_List_Report", resourceCulture);
            }
        }

        public static string Bosch_Sked {
            get {
                return ResourceManager.GetString("Bosch_Sked", resourceCulture);
            }
        }

        public static string Bosch_User {
            get {
                return ResourceManager.GetString("Bosch_User", resourceCulture);
            }
        }

        public static string Bottom {
            get {
                return ResourceManager.GetString("Bottom", resourceCulture);
            }
        }

        public static string Brightness_Tip {
            get {
                return ResourceManager.GetString("Brightness_Tip", resourceCulture);
            }
        }

        public static string Building {
            get {
                return ResourceManager.GetString("Building", resourceCulture);
            }
        }

        public static string Building_Name {
            get {
                return ResourceManager.GetString("Building_Name", resourceCulture);
            }
        }

        public static string Buildings {
            get {
                return ResourceManager.GetString("Buildings", resourceCulture);
            }
        }

        public static string Bulk_Open {
            get {
                return ResourceManager.GetString("Bulk_Open", resourceCulture);
            }
        }

        public static string Bulk_Open_works_with_events_of_the_same_type_Please_select_different_events_and_try_again {
            get {
                return ResourceManager.GetString("Bulk_Open_works_with_events_of_the_same_type_Please_select_different_events_and_try_again", resourceCulture);
            }
        }

        public static string Bus {
            get {
                return ResourceManager.GetString("Bus", resourceCulture);
            }
        }

        public static string Busy {
            get {
                return ResourceManager.GetString("Busy", resourceCulture);
            }
        }

        public static string By_sending_Linked_Objects_all_objects_linked_to_the_event_will_be_sent_along_with_the_event_data_This_may_include_data_of_a_personal_nature_By_clicking_on_this_option_you_accept_this_risk {
            get {
                return ResourceManager.GetString("By_sending_Linked_Objects_all_objects_linked_to_the_event_will_be_sent_along_with_the_event_data_This_may_include_data_of_a_personal_nature_By_clicking_on_this_option_you_accept_this_risk", resourceCulture);
            }
        }

        public static string Cabin_Access {
            get {
                return ResourceManager.GetString("Cabin_Access", resourceCulture);
            }
        }

        public static string Cabin_Access_Cannot_Be_Empty {
            get {
                return ResourceManager.GetString("Cabin_Access_Cannot_Be_Empty", resourceCulture);
            }
        }

        public static string Cabin_Selected {
            get {
                return ResourceManager.GetString("Cabin_Selected", resourceCulture);
            }
        }

        public static string Call_Types_Suported {
            get {
                return ResourceManager.GetString("Call_Types_Suported", resourceCulture);
            }
        }

        public static string camel_Case {
            get {
                return ResourceManager.GetString("camel_Case", resourceCulture);
            }
        }

        public static string Camera {
            get {
                return ResourceManager.GetString("Camera", resourceCulture);
            }
        }

        public static string Camera_Invalid {
            get {
                return ResourceManager.GetString("Camera_Invalid", resourceCulture);
            }
        }

        public static string Camera_IR_Light {
            get {
                return ResourceManager.GetString("Camera_IR_Light", resourceCulture);
            }
        }

        public static string Camera_URL_not_found {
            get {
                return ResourceManager.GetString("Camera_URL_not_found", resourceCulture);
            }
        }

        public static string Camera_View {
            get {
                return ResourceManager.GetString("Camera_View", resourceCulture);
            }
        }

        public static string Camera_White_Light {
            get {
                return ResourceManager.GetString("Camera_White_Light", resourceCulture);
            }
        }

        public static string Cameras {
            get {
                return ResourceManager.GetString("Cameras", resourceCulture);
            }
        }

        public static string Cameras_assigned_will_be_associated_to_input_events {
            get {
                return ResourceManager.GetString("Cameras_assigned_will_be_associated_to_input_events", resourceCulture);
            }
        }

        public static string Cameras_assigned_will_be_associated_to_output_events {
            get {
                return ResourceManager.GetString("Cameras_assigned_will_be_associated_to_output_events", resourceCulture);
            }
        }

        public static string Cameras_assigned_will_be_associated_to_reader_events {
            get {
                return ResourceManager.GetString("Cameras_assigned_will_be_associated_to_reader_events", resourceCulture);
            }
        }

        public static string Cameras_List_Report {
            get {
                return ResourceManager.GetString("Cameras_List_Report", resourceCulture);
            }
        }

        public static string can_receive_system_messages {
            get {
                return ResourceManager.GetString("can_receive_system_messages", resourceCulture);
            }
        }

        public static string Can_Schedule {
            get {
                return ResourceManager.GetString("Can_Schedule", resourceCulture);
            }
        }

        public static string Canada {
            get {
                return ResourceManager.GetString("Canada", resourceCulture);
            }
        }

        public static string Cancel {
            get {
                return ResourceManager.GetString("Cancel", resourceCulture);
            }
        }

        public static string Cancel_Lanmerel_One_Invitation {
            get {
                return ResourceManager.GetString("Cancel_Lanmerel_One_Invitation", resourceCulture);
            }
        }

        public static string Cancel_temporary_Reader_mode {
            get {
                return ResourceManager.GetString("Cancel_temporary_Reader_mode", resourceCulture);
            }
        }

        public static string Canceled {
            get {
                return ResourceManager.GetString("Canceled", resourceCulture);
            }
        }

        public static string Cancelled {
            get {
                return ResourceManager.GetString("Cancelled", resourceCulture);
            }
        }

        public static string Cannot_add_an_attendee_that_has_restricted_access {
            get {
                return ResourceManager.GetString("Cannot_add_an_attendee_that_has_restricted_access", resourceCulture);
            }
        }

        public static string Cannot_Add_More_Than_255_Holidays_To_A_Single_Holiday_Oject {
            get {
                return ResourceManager.GetString("Cannot_Add_More_Than_255_Holidays_To_A_Single_Holiday_Oject", resourceCulture);
            }
        }

        public static string Cannot_assign_a_scheduled_level_for_a_regular_access_level_that_is_already_assigned {
            get {
                return ResourceManager.GetString("Cannot_assign_a_scheduled_level_for_a_regular_access_level_that_is_already_assigned", resourceCulture);
            }
        }

        public static string Cannot_assign_scheduled_access_levels_and_access_level_of_same_type {
            get {
                return ResourceManager.GetString("Cannot_assign_scheduled_access_levels_and_access_level_of_same_type", resourceCulture);
            }
        }

        public static string Cannot_Change_Password {
            get {
                return ResourceManager.GetString("Cannot_Change_Password", resourceCulture);
            }
        }

        public static string Cannot_Save_Unless_Valid_Host_And_Visitor {
            get {
                return ResourceManager.GetString("Cannot_Save_Unless_Valid_Host_And_Visitor", resourceCulture);
            }
        }

        public static string Cannot_save_with_invalid_host_selected {
            get {
                return ResourceManager.GetString("Cannot_save_with_invalid_host_selected", resourceCulture);
            }
        }

        public static string Cannot_send_a_mobile_invite_to_a_person_without_an_assigned_badge_type {
            get {
                return ResourceManager.GetString("Cannot_send_a_mobile_invite_to_a_person_without_an_assigned_badge_type", resourceCulture);
            }
        }

        public static string Capture {
            get {
                return ResourceManager.GetString("Capture", resourceCulture);
            }
        }

        public static string Car_1 {
            get {
                return ResourceManager.GetString("Car_1", resourceCulture);
            }
        }

        public static string Car_10 {
            get {
                return ResourceManager.GetString("Car_10", resourceCulture);
            }
        }

        public static string Car_11 {
            get {
                return ResourceManager.GetString("Car_11", resourceCulture);
            }
        }

        public static string Car_12 {
            get {
                return ResourceManager.GetString("Car_12", resourceCulture);
            }
        }

        public static string Car_13 {
            get {
                return ResourceManager.GetString("Car_13", resourceCulture);
            }
        }

        public static string Car_14 {
            get {
                return ResourceManager.GetString("Car_14", resourceCulture);
            }
        }

        public static string Car_15 {
            get {
                return ResourceManager.GetString("Car_15", resourceCulture);
            }
        }

        public static string Car_16 {
            get {
                return ResourceManager.GetString("Car_16", resourceCulture);
            }
        }

        public static string Car_2 {
            get {
                return ResourceManager.GetString("Car_2", resourceCulture);
            }
        }

        public static string Car_3 {
            get {
                return ResourceManager.GetString("Car_3", resourceCulture);
            }
        }

        public static string Car_4 {
            get {
                return ResourceManager.GetString("Car_4", resourceCulture);
            }
        }

        public static string Car_5 {
            get {
                return ResourceManager.GetString("Car_5", resourceCulture);
            }
        }

        public static string Car_6 {
            get {
                return ResourceManager.GetString("Car_6", resourceCulture);
            }
        }

        public static string Car_7 {
            get {
                return ResourceManager.GetString("Car_7", resourceCulture);
            }
        }

        public static string Car_8 {
            get {
                return ResourceManager.GetString("Car_8", resourceCulture);
            }
        }

        public static string Car_9 {
            get {
                return ResourceManager.GetString("Car_9", resourceCulture);
            }
        }

        public static string Card_Active {
            get {
                return ResourceManager.GetString("Card_Active", resourceCulture);
            }
        }

        public static string Card_Already_Assigned {
            get {
                return ResourceManager.GetString("Card_Already_Assigned", resourceCulture);
            }
        }

        public static string Card_and_PIN {
            get {
                return ResourceManager.GetString("Card_and_PIN", resourceCulture);
            }
        }

        public static string Card_and_PIN_No_Grant_on_Duress {
            get {
                return ResourceManager.GetString("Card_and_PIN_No_Grant_on_Duress", resourceCulture);
            }
        }

        public static string Card_Assignments {
            get {
                return ResourceManager.GetString("Card_Assignments", resourceCulture);
            }
        }

        public static string Card_Assignments_to_be_Extended_within_this_date_range_is {
            get {
                return ResourceManager.GetString("Card_Assignments_to_be_Extended_within_this_date_range_is", resourceCulture);
            }
        }

        public static string Card_assignments_within_the_expires_after_and_expires_before_range_have_been_modified_Please_review_changes_and_try_again {
            get {
                return ResourceManager.GetString("Card_assignments_within_the_expires_after_and_expires_before_range_have_been_modified_Please_review_changes_and_try_again", resourceCulture);
            }
        }

        public static string Card_Bit_Length {
            get {
                return ResourceManager.GetString("Card_Bit_Length", resourceCulture);
            }
        }

        public static string Card_Deactivation_Report {
            get {
                return ResourceManager.GetString("Card_Deactivation_Report", resourceCulture);
            }
        }

        public static string Card_Disabled_In_Lockdown {
            get {
                return ResourceManager.GetString("Card_Disabled_In_Lockdown", resourceCulture);
            }
        }

        public static string Card_Expiry {
            get {
                return ResourceManager.GetString("Card_Expiry", resourceCulture);
            }
        }

        public static string Card_Format {
            get {
                return ResourceManager.GetString("Card_Format", resourceCulture);
            }
        }

        public static string Card_Format_Bit_Length {
            get {
                return ResourceManager.GetString("Card_Format_Bit_Length", resourceCulture);
            }
        }

        public static string Card_Format_Preset {
            get {
                return ResourceManager.GetString("Card_Format_Preset", resourceCulture);
            }
        }

        public static string Card_Format_Type {
            get {
                return ResourceManager.GetString("Card_Format_Type", resourceCulture);
            }
        }

        public static string Card_Formats {
            get {
                return ResourceManager.GetString("Card_Formats", resourceCulture);
            }
        }

        public static string Card_Formats_List_Report {
            get {
                return ResourceManager.GetString("Card_Formats_List_Report", resourceCulture);
            }
        }

        public static string Card_Holder_Options {
            get {
                return ResourceManager.GetString("Card_Holder_Options", resourceCulture);
            }
        }

        public static string Card_is_already_assigned {
            get {
                return ResourceManager.GetString("Card_is_already_assigned", resourceCulture);
            }
        }

        public static string Card_Layout {
            get {
                return ResourceManager.GetString("Card_Layout", resourceCulture);
            }
        }

        public static string Card_Number {
            get {
                return ResourceManager.GetString("Card_Number", resourceCulture);
            }
        }

        public static string Card_Number_Formatting {
            get {
                return ResourceManager.GetString("Card_Number_Formatting", resourceCulture);
            }
        }

        public static string Card_number_must_be_numeric {
            get {
                return ResourceManager.GetString("Card_number_must_be_numeric", resourceCulture);
            }
        }

        public static string Card_Number_Offset {
            get {
                return ResourceManager.GetString("Card_Number_Offset", resourceCulture);
            }
        }

        public static string Card_Numbers {
            get {
                return ResourceManager.GetString("Card_Numbers", resourceCulture);
            }
        }

        public static string Card_Only {
            get {
                return ResourceManager.GetString("Card_Only", resourceCulture);
            }
        }

        public static string Card_or_PIN {
            get {
                return ResourceManager.GetString("Card_or_PIN", resourceCulture);
            }
        }

        public static string Card_Reassignment_Error {
            get {
                return ResourceManager.GetString("Card_Reassignment_Error", resourceCulture);
            }
        }

        public static string Card_Status {
            get {
                return ResourceManager.GetString("Card_Status", resourceCulture);
            }
        }

        public static string Card_Status_Tool_Tip {
            get {
                return ResourceManager.GetString("Card_Status_Tool_Tip", resourceCulture);
            }
        }

        public static string Card_Type {
            get {
                return ResourceManager.GetString("Card_Type", resourceCulture);
            }
        }

        public static string Card_Used {
            get {
                return ResourceManager.GetString("Card_Used", resourceCulture);
            }
        }

        public static string Cardholder_Attendance_Report {
            get {
                return ResourceManager.GetString("Cardholder_Attendance_Report", resourceCulture);
            }
        }

        public static string Cardholder_Tardiness_Report {
            get {
                return ResourceManager.GetString("Cardholder_Tardiness_Report", resourceCulture);
            }
        }

        public static string CardReader_ID {
            get {
                return ResourceManager.GetString("CardReader_ID", resourceCulture);
            }
        }

        public static string Cards {
            get {
                return ResourceManager.GetString("Cards", resourceCulture);
            }
        }

        public static string Center {
            get {
                return ResourceManager.GetString("Center", resourceCulture);
            }
        }

        public static string Change_Controller {
            get {
                return ResourceManager.GetString("Change_Controller", resourceCulture);
            }
        }

        public static string Change_Orientation {
            get {
                return ResourceManager.GetString("Change_Orientation", resourceCulture);
            }
        }

        public static string Change_Override_Accesslevel_Error {
            get {
                return ResourceManager.GetString("Change_Override_Accesslevel_Error", resourceCulture);
            }
        }

        public static string Change_Override_Accesslevel_Error_Part_2 {
            get {
                return ResourceManager.GetString("Change_Override_Accesslevel_Error_Part_2", resourceCulture);
            }
        }

        public static string Change_Password {
            get {
                return ResourceManager.GetString("Change_Password", resourceCulture);
            }
        }

        public static string Change_temporary_Reader_mode_Overrides_any_scheduled_mode_changes {
            get {
                return ResourceManager.GetString("Change_temporary_Reader_mode_Overrides_any_scheduled_mode_changes", resourceCulture);
            }
        }

        public static string Change_the_reader_mode {
            get {
                return ResourceManager.GetString("Change_the_reader_mode", resourceCulture);
            }
        }

        public static string Change_To {
            get {
                return ResourceManager.GetString("Change_To", resourceCulture);
            }
        }

        public static string Change_Username {
            get {
                return ResourceManager.GetString("Change_Username", resourceCulture);
            }
        }

        public static string Change_Username_Password {
            get {
                return ResourceManager.GetString("Change_Username_Password", resourceCulture);
            }
        }

        public static string Changes_May_Effect_Readers {
            get {
                return ResourceManager.GetString("Changes_May_Effect_Readers", resourceCulture);
            }
        }

        public static string Changing_the_authentication_module_requires_a_database_push_to_the_controller {
            get {
                return ResourceManager.GetString("Changing_the_authentication_module_requires_a_database_push_to_the_controller", resourceCulture);
            }
        }

        public static string Changing_the_enable_large_encoded_card_number_requires_a_database_push_to_the_controller {
            get {
                return ResourceManager.GetString("Changing_the_enable_large_encoded_card_number_requires_a_database_push_to_the_controller", resourceCulture);
            }
        }

        public static string Changing_the_max_elevator_floors_may_affect_some_destination_dispatch_readers {
            get {
                return ResourceManager.GetString("Changing_the_max_elevator_floors_may_affect_some_destination_dispatch_readers", resourceCulture);
            }
        }

        public static string Changing_the_orientation_requires_all_the_badge_type_fields_to_be_deleted_Would_you_like_to_continue {
            get {
                return ResourceManager.GetString("Changing_the_orientation_requires_all_the_badge_type_fields_to_be_deleted_Would_you_like_to_continue", resourceCulture);
            }
        }

        public static string Changing_the_orientation_will_move_some_badge_fields_are_you_sure_you_want_to_continue {
            get {
                return ResourceManager.GetString("Changing_the_orientation_will_move_some_badge_fields_are_you_sure_you_want_to_continue", resourceCulture);
            }
        }

        public static string Changing_the_reader_to_an_elevator_reader_will_remove_the_door_contact_rex_and_strike_Are_you_sure_you_want_to_continue {
            get {
                return ResourceManager.GetString("Changing_the_reader_to_an_elevator_reader_will_remove_the_door_contact_rex_and_strike_Are_you_sure_you_want_to_continue", resourceCulture);
            }
        }

        public static string Changing_this_value_will_require_a_reload_of_the_cards_for_each_Dorvevia_Controller {
            get {
                return ResourceManager.GetString("Changing_this_value_will_require_a_reload_of_the_cards_for_each_Dorvevia_Controller", resourceCulture);
            }
        }

        public static string Character_Mask_Constant {
            get {
                return ResourceManager.GetString("Character_Mask_Constant", resourceCulture);
            }
        }

        public static string characters {
            get {
                return ResourceManager.GetString("characters", resourceCulture);
            }
        }

        public static string Check_All {
            get {
                return ResourceManager.GetString("Check_All", resourceCulture);
            }
        }

        public static string Check_All_Days {
            get {
                return ResourceManager.GetString("Check_All_Days", resourceCulture);
            }
        }

        public static string Check_Box {
            get {
                return ResourceManager.GetString("Check_Box", resourceCulture);
            }
        }

        public static string Check_For_Updates {
            get {
                return ResourceManager.GetString("Check_For_Updates", resourceCulture);
            }
        }

        public static string Check_Name {
            get {
                return ResourceManager.GetString("Check_Name", resourceCulture);
            }
        }

        public static string CheckBox {
            get {
                return ResourceManager.GetString("CheckBox", resourceCulture);
            }
        }

        public static string Checked_In {
            get {
                return ResourceManager.GetString("Checked_In", resourceCulture);
            }
        }

        public static string Checked_In_At {
            get {
                return ResourceManager.GetString("Checked_In_At", resourceCulture);
            }
        }

        public static string Checked_Out {
            get {
                return ResourceManager.GetString("Checked_Out", resourceCulture);
            }
        }

        public static string Checked_Out_At {
            get {
                return ResourceManager.GetString("Checked_Out_At", resourceCulture);
            }
        }

        public static string Checking_this_box_allows_for_unlimited_people_in_the_area {
            get {
                return ResourceManager.GetString("Checking_this_box_allows_for_unlimited_people_in_the_area", resourceCulture);
            }
        }

        public static string Choose_which_source_you_wish_to_use_for_visual_verification {
            get {
                return ResourceManager.GetString("Choose_which_source_you_wish_to_use_for_visual_verification", resourceCulture);
            }
        }

        public static string City {
            get {
                return ResourceManager.GetString("City", resourceCulture);
            }
        }

        public static string Classroom {
            get {
                return ResourceManager.GetString("Classroom", resourceCulture);
            }
        }

        public static string Clean_Expired_Cards {
            get {
                return ResourceManager.GetString("Clean_Expired_Cards", resourceCulture);
            }
        }

        public static string Clean_Expired_Cards_Tooltip {
            get {
                return ResourceManager.GetString("Clean_Expired_Cards_Tooltip", resourceCulture);
            }
        }

        public static string Clear {
            get {
                return ResourceManager.GetString("Clear", resourceCulture);
            }
        }

        public static string Clear_and_Reload_Cards {
            get {
                return ResourceManager.GetString("Clear_and_Reload_Cards", resourceCulture);
            }
        }

        public static string Clear_Area {
            get {
                return ResourceManager.GetString("Clear_Area", resourceCulture);
            }
        }

        public static string Clear_Area_Warnning {
            get {
                return ResourceManager.GetString("Clear_Area_Warnning", resourceCulture);
            }
        }

        public static string Clear_Error_Logs {
            get {
                return ResourceManager.GetString("Clear_Error_Logs", resourceCulture);
            }
        }

        public static string Clear_Floorplan {
            get {
                return ResourceManager.GetString("Clear_Floorplan", resourceCulture);
            }
        }

        public static string Clear_Inactive_Alarms {
            get {
                return ResourceManager.GetString("Clear_Inactive_Alarms", resourceCulture);
            }
        }

        public static string Clear_Non_Pending {
            get {
                return ResourceManager.GetString("Clear_Non_Pending", resourceCulture);
            }
        }

        public static string Click_to_add_access_levels_only {
            get {
                return ResourceManager.GetString("Click_to_add_access_levels_only", resourceCulture);
            }
        }

        public static string Click_to_add_and_remove_access_levels {
            get {
                return ResourceManager.GetString("Click_to_add_and_remove_access_levels", resourceCulture);
            }
        }

        public static string Client_Id {
            get {
                return ResourceManager.GetString("Client_Id", resourceCulture);
            }
        }

        public static string Client_Information {
            get {
                return ResourceManager.GetString("Client_Information", resourceCulture);
            }
        }

        public static string Client_Secret {
            get {
                return ResourceManager.GetString("Client_Secret", resourceCulture);
            }
        }

        public static string Clock_And_Data {
            get {
                return ResourceManager.GetString("Clock_And_Data", resourceCulture);
            }
        }

        public static string Clock_And_Data_With_Mag_Stripe {
            get {
                return ResourceManager.GetString("Clock_And_Data_With_Mag_Stripe", resourceCulture);
            }
        }

        public static string Clock_In {
            get {
                return ResourceManager.GetString("Clock_In", resourceCulture);
            }
        }

        public static string Clock_Out {
            get {
                return ResourceManager.GetString("Clock_Out", resourceCulture);
            }
        }
    }
}
