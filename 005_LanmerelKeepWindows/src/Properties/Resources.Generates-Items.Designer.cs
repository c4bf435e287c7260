namespace Lanmerel.Keep.Windows.Properties {
    // No point to these warning, as this is auto-generated code.
#pragma warning disable IDE1006 // Naming Styles
#pragma warning disable IDE0021 // Use expression body for constructors
#pragma warning disable IDE0022 // Use expression body for methods
#pragma warning disable IDE0025 // Use expression body for properties
#pragma warning disable IDE0040 // Add accessibility modifiers
#pragma warning disable IDE0059 // Unnecessary assignment of a value

    public partial class Resources {
        
        /// <summary>
        ///   Looks up a localized string similar to Generates a report showing the time each cardholder is present for a specified week for a designated entry and exit reader.
        /// </summary>
        public static string Generates_a_report_showing_the_time_each_cardholder_is_present_for_a_specified_week_for_a_designated_entry_and_exit_reader {
            get {
                return ResourceManager.GetString("Generates_a_report_showing_the_time_each_cardholder_is_present_for_a_specified_week_for_a_designated_entry_and_exit_reader", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Generates an auditing log report of user activity.
        /// </summary>
        public static string Generates_an_audit_log_report_of_user_activity {
            get {
                return ResourceManager.GetString("Generates_an_audit_log_report_of_user_activity", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Generic.
        /// </summary>
        public static string Generic {
            get {
                return ResourceManager.GetString("Generic", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Get Client Secret.
        /// </summary>
        public static string Get_Client_Secret {
            get {
                return ResourceManager.GetString("Get_Client_Secret", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Given Name.
        /// </summary>
        public static string Given_Name {
            get {
                return ResourceManager.GetString("Given_Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Global Search.
        /// </summary>
        public static string Global_Search {
            get {
                return ResourceManager.GetString("Global_Search", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Global Search Report.
        /// </summary>
        public static string Global_Search_Report {
            get {
                return ResourceManager.GetString("Global_Search_Report", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Global Service.
        /// </summary>
        public static string Global_Service {
            get {
                return ResourceManager.GetString("Global_Service", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unable to subscribe to events. Client is not initalized..
        /// </summary>
        public static string GlobalContext_SubscribeToEvents_Unable_to_subscribe_to_events__Client_is_not_initalized {
            get {
                return ResourceManager.GetString("GlobalContext_SubscribeToEvents_Unable_to_subscribe_to_events__Client_is_not_initalized", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Go To Floorplan.
        /// </summary>
        public static string Go_to_Floorplan {
            get {
                return ResourceManager.GetString("Go_to_Floorplan", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Good Friday.
        /// </summary>
        public static string Good_Friday {
            get {
                return ResourceManager.GetString("Good_Friday", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Grace Period.
        /// </summary>
        public static string Grace_Period {
            get {
                return ResourceManager.GetString("Grace_Period", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Grace period cannot be zero..
        /// </summary>
        public static string Grace_period_cannot_be_zero {
            get {
                return ResourceManager.GetString("Grace_period_cannot_be_zero", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Grant.
        /// </summary>
        public static string Grant {
            get {
                return ResourceManager.GetString("Grant", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Grant Type.
        /// </summary>
        public static string Grant_Type {
            get {
                return ResourceManager.GetString("Grant_Type", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Grant Wait Time.
        /// </summary>
        public static string Grant_Wait_Time {
            get {
                return ResourceManager.GetString("Grant_Wait_Time", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Time to wait for host to response before granting passage through a door or gate..
        /// </summary>
        public static string Grant_Wait_Time_Tip {
            get {
                return ResourceManager.GetString("Grant_Wait_Time_Tip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Green.
        /// </summary>
        public static string Green {
            get {
                return ResourceManager.GetString("Green", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Grid Layout.
        /// </summary>
        public static string Grid_Layout {
            get {
                return ResourceManager.GetString("Grid_Layout", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Ground Line A.
        /// </summary>
        public static string Ground_Line_A {
            get {
                return ResourceManager.GetString("Ground_Line_A", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Ground Line B.
        /// </summary>
        public static string Ground_Line_B {
            get {
                return ResourceManager.GetString("Ground_Line_B", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Group.
        /// </summary>
        public static string Group {
            get {
                return ResourceManager.GetString("Group", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Group Attribute Names.
        /// </summary>
        public static string Group_Attribute_Names {
            get {
                return ResourceManager.GetString("Group_Attribute_Names", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Attributes to pass as additional information for receiving server.
        /// </summary>
        public static string Group_Attribute_Names_Tooltip {
            get {
                return ResourceManager.GetString("Group_Attribute_Names_Tooltip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Group Box.
        /// </summary>
        public static string Group_Box {
            get {
                return ResourceManager.GetString("Group_Box", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Group Mappings.
        /// </summary>
        public static string Group_Mappings {
            get {
                return ResourceManager.GetString("Group_Mappings", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to To establish an SSO service that requires user groups, you must have pre-created user groups and can specify user group mappings below. User group names need to match the read email attribute used from the service..
        /// </summary>
        public static string Group_Mappings_info {
            get {
                return ResourceManager.GetString("Group_Mappings_info", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to [AttributeValue]={KeepUserGroup}.
        /// </summary>
        public static string Group_Mappings_Placeholder {
            get {
                return ResourceManager.GetString("Group_Mappings_Placeholder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Group Number.
        /// </summary>
        public static string Group_Number {
            get {
                return ResourceManager.GetString("Group_Number", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to GroupBox.
        /// </summary>
        public static string GroupBox {
            get {
                return ResourceManager.GetString("GroupBox", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Groups.
        /// </summary>
        public static string Groups {
            get {
                return ResourceManager.GetString("Groups", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Groups and users require at least 1 permission to be selected.
        /// </summary>
        public static string Groups_and_users_require_at_least_1_permission_to_be_selected {
            get {
                return ResourceManager.GetString("Groups_and_users_require_at_least_1_permission_to_be_selected", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Groups List Report.
        /// </summary>
        public static string Groups_List_Report {
            get {
                return ResourceManager.GetString("Groups_List_Report", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Hard Lock.
        /// </summary>
        public static string Hard {
            get {
                return ResourceManager.GetString("Hard", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Hardware.
        /// </summary>
        public static string Hardware {
            get {
                return ResourceManager.GetString("Hardware", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Hardware assigned will associate this camera to reader events..
        /// </summary>
        public static string Hardware_assigned_will_associate_this_camera_to_reader_events {
            get {
                return ResourceManager.GetString("Hardware_assigned_will_associate_this_camera_to_reader_events", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Hardware assigned will associate this view to reader events..
        /// </summary>
        public static string Hardware_assigned_will_associate_this_view_to_reader_events {
            get {
                return ResourceManager.GetString("Hardware_assigned_will_associate_this_view_to_reader_events", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Hardware Panel.
        /// </summary>
        public static string Hardware_Panel {
            get {
                return ResourceManager.GetString("Hardware_Panel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Hardware Provisioning.
        /// </summary>
        public static string Hardware_Provisioning {
            get {
                return ResourceManager.GetString("Hardware_Provisioning", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Hardware Settings.
        /// </summary>
        public static string Hardware_Settings {
            get {
                return ResourceManager.GetString("Hardware_Settings", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Hardware Type.
        /// </summary>
        public static string Hardware_Type {
            get {
                return ResourceManager.GetString("Hardware_Type", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to has been canceled.
        /// </summary>
        public static string has_been_canceled {
            get {
                return ResourceManager.GetString("has_been_canceled", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to has been deleted by another user. The window will now close..
        /// </summary>
        public static string has_been_deleted_by_another_user_The_window_will_now_close {
            get {
                return ResourceManager.GetString("has_been_deleted_by_another_user_The_window_will_now_close", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to has been modified by another user. Would you like to discard all changes and refresh..
        /// </summary>
        public static string has_been_modified_by_another_user_Would_you_like_to_discard_all_changes_and_refresh {
            get {
                return ResourceManager.GetString("has_been_modified_by_another_user_Would_you_like_to_discard_all_changes_and_refresh", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Has front and back Floors.
        /// </summary>
        public static string Has_front_and_back_Floors {
            get {
                return ResourceManager.GetString("Has_front_and_back_Floors", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to have been removed.
        /// </summary>
        public static string have_been_removed {
            get {
                return ResourceManager.GetString("have_been_removed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Header.
        /// </summary>
        public static string Header {
            get {
                return ResourceManager.GetString("Header", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Heavy Lock.
        /// </summary>
        public static string Heavy {
            get {
                return ResourceManager.GetString("Heavy", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Height.
        /// </summary>
        public static string Height {
            get {
                return ResourceManager.GetString("Height", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Hex Value.
        /// </summary>
        public static string Hex_Value {
            get {
                return ResourceManager.GetString("Hex_Value", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to HID.
        /// </summary>
        public static string HID {
            get {
                return ResourceManager.GetString("HID", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to 26 Bit.
        /// </summary>
        public static string HID_26_Bit_Format {
            get {
                return ResourceManager.GetString("HID_26_Bit_Format", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to 34-Bit Wiegand with Parity Control.
        /// </summary>
        public static string HID_34_Bit_Preset {
            get {
                return ResourceManager.GetString("HID_34_Bit_Preset", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to 35-Bit Corporate 1000.
        /// </summary>
        public static string HID_35_Bit_Corporate_1000 {
            get {
                return ResourceManager.GetString("HID_35_Bit_Corporate_1000", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to 48-Bit Corporate 1000.
        /// </summary>
        public static string HID_48_Bit_Corporate_1000 {
            get {
                return ResourceManager.GetString("HID_48_Bit_Corporate_1000", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to HID Managed 37-Bit.
        /// </summary>
        public static string HID_Managed_37_Bit_Format {
            get {
                return ResourceManager.GetString("HID_Managed_37_Bit_Format", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to HID Mobile Credentials.
        /// </summary>
        public static string HID_Mobile_Credentials {
            get {
                return ResourceManager.GetString("HID_Mobile_Credentials", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to HID Origo.
        /// </summary>
        public static string HID_Origo {
            get {
                return ResourceManager.GetString("HID_Origo", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to HID Type.
        /// </summary>
        public static string HID_Type {
            get {
                return ResourceManager.GetString("HID_Type", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Hide Password.
        /// </summary>
        public static string Hide_Password {
            get {
                return ResourceManager.GetString("Hide_Password", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Hide Person Information.
        /// </summary>
        public static string Hide_Person_Information {
            get {
                return ResourceManager.GetString("Hide_Person_Information", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Hide PIN.
        /// </summary>
        public static string Hide_PIN {
            get {
                return ResourceManager.GetString("Hide_PIN", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to High.
        /// </summary>
        public static string High {
            get {
                return ResourceManager.GetString("High", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to High Priority.
        /// </summary>
        public static string High_Priority {
            get {
                return ResourceManager.GetString("High_Priority", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to High Priority Alarm.
        /// </summary>
        public static string High_Priority_Alarm {
            get {
                return ResourceManager.GetString("High_Priority_Alarm", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to High Resistance.
        /// </summary>
        public static string High_Resistance {
            get {
                return ResourceManager.GetString("High_Resistance", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Hold Time.
        /// </summary>
        public static string Hold_Time {
            get {
                return ResourceManager.GetString("Hold_Time", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Hold Time Max.
        /// </summary>
        public static string Hold_Time_Max {
            get {
                return ResourceManager.GetString("Hold_Time_Max", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Holiday.
        /// </summary>
        public static string Holiday {
            get {
                return ResourceManager.GetString("Holiday", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Holiday Durations.
        /// </summary>
        public static string Holiday_Durations {
            get {
                return ResourceManager.GetString("Holiday_Durations", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Holiday Generator.
        /// </summary>
        public static string Holiday_Generator {
            get {
                return ResourceManager.GetString("Holiday_Generator", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Generate Holidays.
        /// </summary>
        public static string Holiday_Generator_New {
            get {
                return ResourceManager.GetString("Holiday_Generator_New", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Holiday Group Membership.
        /// </summary>
        public static string Holiday_Group_Membership {
            get {
                return ResourceManager.GetString("Holiday_Group_Membership", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Holiday Management.
        /// </summary>
        public static string Holiday_Management {
            get {
                return ResourceManager.GetString("Holiday_Management", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Holiday Name.
        /// </summary>
        public static string Holiday_Name {
            get {
                return ResourceManager.GetString("Holiday_Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Holiday Subscription.
        /// </summary>
        public static string Holiday_Subscription {
            get {
                return ResourceManager.GetString("Holiday_Subscription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Template.
        /// </summary>
        public static string Holiday_Template {
            get {
                return ResourceManager.GetString("Holiday_Template", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Holiday Type.
        /// </summary>
        public static string Holiday_Type {
            get {
                return ResourceManager.GetString("Holiday_Type", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Holiday Day.
        /// </summary>
        public static string HolidayDay {
            get {
                return ResourceManager.GetString("HolidayDay", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Holidays.
        /// </summary>
        public static string Holidays {
            get {
                return ResourceManager.GetString("Holidays", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Holidays have been successfully created for the specified locations from now until the end of the year..
        /// </summary>
        public static string Holidays_have_been_successfully_created_for_the_specified_locations_from_now_until_the_end_of_the_year {
            get {
                return ResourceManager.GetString("Holidays_have_been_successfully_created_for_the_specified_locations_from_now_until_the_end_of_the_year", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Holidays List Report.
        /// </summary>
        public static string Holidays_List_Report {
            get {
                return ResourceManager.GetString("Holidays_List_Report", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Holidays that fall on weekends will be generated for the following Monday..
        /// </summary>
        public static string Holidays_that_fall_on_weekends_will_be_generated_for_the_following_Monday {
            get {
                return ResourceManager.GetString("Holidays_that_fall_on_weekends_will_be_generated_for_the_following_Monday", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Holidays that fall on weekends will be generated for the Friday before..
        /// </summary>
        public static string Holidays_that_fall_on_weekends_will_be_generated_for_the_Friday_before {
            get {
                return ResourceManager.GetString("Holidays_that_fall_on_weekends_will_be_generated_for_the_Friday_before", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Holidays that fall on weekends will be generated for the Friday before if it&apos;s on a Saturday or for the following Monday if it&apos;s on a Sunday..
        /// </summary>
        public static string Holidays_that_fall_on_weekends_will_be_generated_for_the_Friday_before_if_it_s_on_a_Saturday_or_for_the_following_Monday_if_it_s_on_a_Sunday {
            get {
                return ResourceManager.GetString("Holidays_that_fall_on_weekends_will_be_generated_for_the_Friday_before_if_it's_on_a_Saturday_o" +
                        "r_for_the_following_Monday_if_it's_on_a_Sunday", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Holidays will be created on their exact date.
        /// </summary>
        public static string Holidays_will_be_created_on_their_exact_date {
            get {
                return ResourceManager.GetString("Holidays_will_be_created_on_their_exact_date", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Home.
        /// </summary>
        public static string Home {
            get {
                return ResourceManager.GetString("Home", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Home Address.
        /// </summary>
        public static string Home_Address {
            get {
                return ResourceManager.GetString("Home_Address", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Home City.
        /// </summary>
        public static string Home_City {
            get {
                return ResourceManager.GetString("Home_City", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Home Country.
        /// </summary>
        public static string Home_Country {
            get {
                return ResourceManager.GetString("Home_Country", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Home Email.
        /// </summary>
        public static string Home_Email {
            get {
                return ResourceManager.GetString("Home_Email", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Home Phone.
        /// </summary>
        public static string Home_Phone {
            get {
                return ResourceManager.GetString("Home_Phone", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Home Postal Code.
        /// </summary>
        public static string Home_Postal_Code {
            get {
                return ResourceManager.GetString("Home_Postal_Code", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Home Province.
        /// </summary>
        public static string Home_Province {
            get {
                return ResourceManager.GetString("Home_Province", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Home State/Province.
        /// </summary>
        public static string Home_State_Province {
            get {
                return ResourceManager.GetString("Home_State_Province", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Home Street.
        /// </summary>
        public static string Home_Street {
            get {
                return ResourceManager.GetString("Home_Street", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Home Zip/Postal Code.
        /// </summary>
        public static string Home_Zip_Postal_Code {
            get {
                return ResourceManager.GetString("Home_Zip_Postal_Code", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Horizontal Alignment.
        /// </summary>
        public static string Horizontal_Alignment {
            get {
                return ResourceManager.GetString("Horizontal_Alignment", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Host.
        /// </summary>
        public static string Host {
            get {
                return ResourceManager.GetString("Host", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Grant Access.
        /// </summary>
        public static string Host_Check_Default_Is_Grant {
            get {
                return ResourceManager.GetString("Host_Check_Default_Is_Grant", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Host Message.
        /// </summary>
        public static string Host_Message {
            get {
                return ResourceManager.GetString("Host_Message", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Host Name.
        /// </summary>
        public static string Host_Name {
            get {
                return ResourceManager.GetString("Host_Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to If this is selected, always grant access through the gate when host is required..
        /// </summary>
        public static string Host_Name_Tool_Tip {
            get {
                return ResourceManager.GetString("Host_Name_Tool_Tip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to HostRequired.
        /// </summary>
        public static string Host_Required {
            get {
                return ResourceManager.GetString("Host_Required", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Host Response Timeout.
        /// </summary>
        public static string Host_Response_Timeout {
            get {
                return ResourceManager.GetString("Host_Response_Timeout", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Host Settings.
        /// </summary>
        public static string Host_Settings {
            get {
                return ResourceManager.GetString("Host_Settings", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Hosts.
        /// </summary>
        public static string Hosts {
            get {
                return ResourceManager.GetString("Hosts", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Hour Max.
        /// </summary>
        public static string Hour_Max {
            get {
                return ResourceManager.GetString("Hour_Max", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Hours.
        /// </summary>
        public static string Hours {
            get {
                return ResourceManager.GetString("Hours", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to HTML Access.
        /// </summary>
        public static string HTML_Access {
            get {
                return ResourceManager.GetString("HTML_Access", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to http://server-address.com.
        /// </summary>
        public static string http_serveraddress_com {
            get {
                return ResourceManager.GetString("http_serveraddress_com", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to I Accept.
        /// </summary>
        public static string I_Accept {
            get {
                return ResourceManager.GetString("I_Accept", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to I accept the terms.
        /// </summary>
        public static string I_accept_the_terms {
            get {
                return ResourceManager.GetString("I_accept_the_terms", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to I accept the terms in the License Agreement.
        /// </summary>
        public static string I_accept_the_terms_in_the_License_Agreement {
            get {
                return ResourceManager.GetString("I_accept_the_terms_in_the_License_Agreement", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to I Decline.
        /// </summary>
        public static string I_Decline {
            get {
                return ResourceManager.GetString("I_Decline", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to ID Photo For.
        /// </summary>
        public static string ID_Photo_for {
            get {
                return ResourceManager.GetString("ID_Photo_for", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to ID Report For.
        /// </summary>
        public static string ID_Report_for {
            get {
                return ResourceManager.GetString("ID_Report_for", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Card Number Range Start.
        /// </summary>
        public static string ID_Scan_Card_Number_Range_Start {
            get {
                return ResourceManager.GetString("ID_Scan_Card_Number_Range_Start", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to ID Scan Station Configuration.
        /// </summary>
        public static string Id_Scanner_Settings {
            get {
                return ResourceManager.GetString("Id_Scanner_Settings", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Identification Photo.
        /// </summary>
        public static string Identification_Photo {
            get {
                return ResourceManager.GetString("Identification_Photo", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Identity Provider.
        /// </summary>
        public static string Identity_Provider {
            get {
                return ResourceManager.GetString("Identity_Provider", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to This configuration will not be imported because the configuration is requesting (X) user groups when this version of the software doesn&apos;t allow for it. Please contact support for more information..
        /// </summary>
        public static string identity_provider_configuration_with_no_assigned_user_groups {
            get {
                return ResourceManager.GetString("identity_provider_configuration_with_no_assigned_user_groups", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to If Home Address Selected.
        /// </summary>
        public static string If_Home_Address_Selected {
            get {
                return ResourceManager.GetString("If_Home_Address_Selected", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to If selected, the report will only return active cards..
        /// </summary>
        public static string If_selected_the_report_will_only_return_active_cards {
            get {
                return ResourceManager.GetString("If_selected_the_report_will_only_return_active_cards", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to If selected, the report will only return people with active cards..
        /// </summary>
        public static string If_selected_the_report_will_only_return_people_with_cards {
            get {
                return ResourceManager.GetString("If_selected_the_report_will_only_return_people_with_cards", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to If the area is disabled, no one can enter it..
        /// </summary>
        public static string If_the_area_is_disabled_no_one_can_enter_it {
            get {
                return ResourceManager.GetString("If_the_area_is_disabled_no_one_can_enter_it", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Image.
        /// </summary>
        public static string Image {
            get {
                return ResourceManager.GetString("Image", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Image cannot exceed.
        /// </summary>
        public static string Image_cannot_exceed {
            get {
                return ResourceManager.GetString("Image_cannot_exceed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Image exceeds 15MB. Resizing image to reduce the file size....
        /// </summary>
        public static string Image_exceeds_15MB_Resizing_image_to_reduce_the_file_size {
            get {
                return ResourceManager.GetString("Image_exceeds_15MB_Resizing_image_to_reduce_the_file_size", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Image For.
        /// </summary>
        public static string Image_for {
            get {
                return ResourceManager.GetString("Image_for", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Images.
        /// </summary>
        public static string Images {
            get {
                return ResourceManager.GetString("Images", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Import.
        /// </summary>
        public static string Import {
            get {
                return ResourceManager.GetString("Import", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Import a document.
        /// </summary>
        public static string Import_a_document {
            get {
                return ResourceManager.GetString("Import_a_document", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Import Cameras.
        /// </summary>
        public static string Import_Cameras {
            get {
                return ResourceManager.GetString("Import_Cameras", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Import Configuration.
        /// </summary>
        public static string Import_Configuration {
            get {
                return ResourceManager.GetString("Import_Configuration", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Import Devices.
        /// </summary>
        public static string Import_Devices {
            get {
                return ResourceManager.GetString("Import_Devices", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Import Stations.
        /// </summary>
        public static string Import_Stations {
            get {
                return ResourceManager.GetString("Import_Stations", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Import Template.
        /// </summary>
        public static string Import_Template {
            get {
                return ResourceManager.GetString("Import_Template", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Import x509 Certificate.
        /// </summary>
        public static string Import_x509_Certificate {
            get {
                return ResourceManager.GetString("Import_x509_Certificate", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to In.
        /// </summary>
        public static string In {
            get {
                return ResourceManager.GetString("In", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to In Call.
        /// </summary>
        public static string In_Call {
            get {
                return ResourceManager.GetString("In_Call", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to In Progress.
        /// </summary>
        public static string In_Progress {
            get {
                return ResourceManager.GetString("In_Progress", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to In Time (Adjusted).
        /// </summary>
        public static string In_Time_Adjusted {
            get {
                return ResourceManager.GetString("In_Time_Adjusted", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Inactive.
        /// </summary>
        public static string Inactive {
            get {
                return ResourceManager.GetString("Inactive", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Include Child Folders.
        /// </summary>
        public static string Include_Child_Folders {
            get {
                return ResourceManager.GetString("Include_Child_Folders", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Include Child Folders Span Scope.
        /// </summary>
        public static string Include_Child_Folders_Span_Scope {
            get {
                return ResourceManager.GetString("Include_Child_Folders_Span_Scope", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Include Children.
        /// </summary>
        public static string Include_Children {
            get {
                return ResourceManager.GetString("Include_Children", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Include Linked Objects.
        /// </summary>
        public static string Include_Linked_Objects {
            get {
                return ResourceManager.GetString("Include_Linked_Objects", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Include Related Objects.
        /// </summary>
        public static string Include_Related_Objects {
            get {
                return ResourceManager.GetString("Include_Related_Objects", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Indefinite.
        /// </summary>
        public static string Indefinite {
            get {
                return ResourceManager.GetString("Indefinite", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Infinity.
        /// </summary>
        public static string infinity {
            get {
                return ResourceManager.GetString("infinity", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Infinity 37-bit.
        /// </summary>
        public static string Infinity_37_Bit {
            get {
                return ResourceManager.GetString("Infinity_37_Bit", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Infinity 37-bit (No Parity).
        /// </summary>
        public static string Infinity_37_Bit_No_Parity {
            get {
                return ResourceManager.GetString("Infinity_37_Bit_No_Parity", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Input.
        /// </summary>
        public static string Input {
            get {
                return ResourceManager.GetString("Input", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Input Summary Report.
        /// </summary>
        public static string Input_Summary_Report {
            get {
                return ResourceManager.GetString("Input_Summary_Report", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Inputs.
        /// </summary>
        public static string Inputs {
            get {
                return ResourceManager.GetString("Inputs", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Inputs List Report.
        /// </summary>
        public static string Inputs_List_Report {
            get {
                return ResourceManager.GetString("Inputs_List_Report", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Insert.
        /// </summary>
        public static string Insert {
            get {
                return ResourceManager.GetString("Insert", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to INSERT_VALUE.
        /// </summary>
        public static string INSERT_VALUE {
            get {
                return ResourceManager.GetString("INSERT_VALUE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Inspect.
        /// </summary>
        public static string Inspect {
            get {
                return ResourceManager.GetString("Inspect", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Install Mode.
        /// </summary>
        public static string Install_Mode {
            get {
                return ResourceManager.GetString("Install_Mode", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Install/Update HID.
        /// </summary>
        public static string Install_Update_HID {
            get {
                return ResourceManager.GetString("Install_Update_HID", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Instance.
        /// </summary>
        public static string Instance {
            get {
                return ResourceManager.GetString("Instance", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Instance contains invalid special characters..
        /// </summary>
        public static string Instance_contains_invalid_special_characters {
            get {
                return ResourceManager.GetString("Instance_contains_invalid_special_characters", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Instance Folder.
        /// </summary>
        public static string Instance_Folder {
            get {
                return ResourceManager.GetString("Instance_Folder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Instance Key.
        /// </summary>
        public static string Instance_Key {
            get {
                return ResourceManager.GetString("Instance_Key", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Instance Login Name.
        /// </summary>
        public static string Instance_Login_Name {
            get {
                return ResourceManager.GetString("Instance_Login_Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Instance Name.
        /// </summary>
        public static string Instance_Name {
            get {
                return ResourceManager.GetString("Instance_Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Instance Origin.
        /// </summary>
        public static string Instance_Origin {
            get {
                return ResourceManager.GetString("Instance_Origin", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Instance Settings.
        /// </summary>
        public static string Instance_Settings {
            get {
                return ResourceManager.GetString("Instance_Settings", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Instance Settings for.
        /// </summary>
        public static string Instance_Settings_for {
            get {
                return ResourceManager.GetString("Instance_Settings_for", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to is too large.
        /// </summary>
        public static string instance_to_large {
            get {
                return ResourceManager.GetString("instance_to_large", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Instance Type.
        /// </summary>
        public static string Instance_Type {
            get {
                return ResourceManager.GetString("Instance_Type", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Demo.
        /// </summary>
        public static string Instance_Type_DEMO {
            get {
                return ResourceManager.GetString("Instance_Type_DEMO", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Enterprise.
        /// </summary>
        public static string Instance_Type_ENTERPRISE {
            get {
                return ResourceManager.GetString("Instance_Type_ENTERPRISE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Standard.
        /// </summary>
        public static string Instance_Type_STANDARD {
            get {
                return ResourceManager.GetString("Instance_Type_STANDARD", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to VAR.
        /// </summary>
        public static string Instance_Type_VAR {
            get {
                return ResourceManager.GetString("Instance_Type_VAR", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Instances not Opted Into New holidays.
        /// </summary>
        public static string Instances_Not_Opted_Into_New_holidays {
            get {
                return ResourceManager.GetString("Instances_Not_Opted_Into_New_holidays", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Instructions.
        /// </summary>
        public static string Instructions {
            get {
                return ResourceManager.GetString("Instructions", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Intercom.
        /// </summary>
        public static string Intercom {
            get {
                return ResourceManager.GetString("Intercom", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Interfaces.
        /// </summary>
        public static string Interfaces {
            get {
                return ResourceManager.GetString("Interfaces", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Intrusion.
        /// </summary>
        public static string Intrusion {
            get {
                return ResourceManager.GetString("Intrusion", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Intrusion Output.
        /// </summary>
        public static string Intrusion_Output {
            get {
                return ResourceManager.GetString("Intrusion_Output", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Observed Outputs.
        /// </summary>
        public static string Intrusion_Outputs {
            get {
                return ResourceManager.GetString("Intrusion_Outputs", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Intrusion Users.
        /// </summary>
        public static string Intrusion_Users {
            get {
                return ResourceManager.GetString("Intrusion_Users", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Invalid Host.
        /// </summary>
        public static string Invalid_Host {
            get {
                return ResourceManager.GetString("Invalid_Host", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Invalid Host and/or Visitor.
        /// </summary>
        public static string Invalid_Host_And_Or_Visitor {
            get {
                return ResourceManager.GetString("Invalid_Host_And_Or_Visitor", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Invalid Selection: Floors can only be configured once..
        /// </summary>
        public static string Invalid_selection_floors_can_only_be_configured_once {
            get {
                return ResourceManager.GetString("Invalid_selection_floors_can_only_be_configured_once", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Invitation Canceled.
        /// </summary>
        public static string Invitation_Canceled {
            get {
                return ResourceManager.GetString("Invitation_Canceled", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Invitation could not be delivered too.
        /// </summary>
        public static string Invitation_could_not_be_delivered_to {
            get {
                return ResourceManager.GetString("Invitation_could_not_be_delivered_to", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Invitation could not be delivered too the person specified!.
        /// </summary>
        public static string Invitation_could_not_be_delivered_to_the_person_specified {
            get {
                return ResourceManager.GetString("Invitation_could_not_be_delivered_to_the_person_specified", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Invitation Sent.
        /// </summary>
        public static string Invitation_Sent {
            get {
                return ResourceManager.GetString("Invitation_Sent", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Invitation Sent Successfully to.
        /// </summary>
        public static string Invitation_Sent_Successfully_to {
            get {
                return ResourceManager.GetString("Invitation_Sent_Successfully_to", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Invitation Sent to.
        /// </summary>
        public static string Invitation_Sent_to {
            get {
                return ResourceManager.GetString("Invitation_Sent_to", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Invitation to.
        /// </summary>
        public static string Invitation_to {
            get {
                return ResourceManager.GetString("Invitation_to", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Invite Team Member.
        /// </summary>
        public static string Invite_Team_Member {
            get {
                return ResourceManager.GetString("Invite_Team_Member", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to IP Address.
        /// </summary>
        public static string IP_Address {
            get {
                return ResourceManager.GetString("IP_Address", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to IPBridge2.
        /// </summary>
        public static string IPBridge2 {
            get {
                return ResourceManager.GetString("IPBridge2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to IPBridge3.
        /// </summary>
        public static string IPBridge3 {
            get {
                return ResourceManager.GetString("IPBridge3", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Continuous Active.
        /// </summary>
        public static string Is_Continous_Active {
            get {
                return ResourceManager.GetString("Is_Continous_Active", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to is currently in use.
        /// </summary>
        public static string is_currently_in_use {
            get {
                return ResourceManager.GetString("is_currently_in_use", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Is Enabled.
        /// </summary>
        public static string Is_Enabled {
            get {
                return ResourceManager.GetString("Is_Enabled", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Global.
        /// </summary>
        public static string Is_Global {
            get {
                return ResourceManager.GetString("Is_Global", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Indicates if the holiday is to be available to all instances of Keep on the server..
        /// </summary>
        public static string Is_Global_Service_Tooltip {
            get {
                return ResourceManager.GetString("Is_Global_Service_Tooltip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Indicates if the holiday is to be available to all instances of Keep on the server..
        /// </summary>
        public static string Is_Global_Tool_Tip {
            get {
                return ResourceManager.GetString("Is_Global_Tool_Tip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Is Kone Controller.
        /// </summary>
        public static string Is_Kone_Controller {
            get {
                return ResourceManager.GetString("Is_Kone_Controller", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Is Mitsubishi Controller.
        /// </summary>
        public static string Is_Mitsubishi_Controller {
            get {
                return ResourceManager.GetString("Is_Mitsubishi_Controller", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Is Mitsubishi Primary Controller.
        /// </summary>
        public static string Is_Mitsubishi_Primary {
            get {
                return ResourceManager.GetString("Is_Mitsubishi_Primary", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Is Otis Controller.
        /// </summary>
        public static string Is_Otis_Controller {
            get {
                return ResourceManager.GetString("Is_Otis_Controller", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Is Otis Primary Controller.
        /// </summary>
        public static string Is_Otis_Primary {
            get {
                return ResourceManager.GetString("Is_Otis_Primary", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to is private.
        /// </summary>
        public static string is_private {
            get {
                return ResourceManager.GetString("is_private", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to is public.
        /// </summary>
        public static string is_public {
            get {
                return ResourceManager.GetString("is_public", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Is ThyssenKrump Controller.
        /// </summary>
        public static string Is_ThyssenKrump_Controller {
            get {
                return ResourceManager.GetString("Is_ThyssenKrump_Controller", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Is ThyssenKrupp Primary Controller.
        /// </summary>
        public static string Is_ThyssenKrupp_Primary {
            get {
                return ResourceManager.GetString("Is_ThyssenKrupp_Primary", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Is Group.
        /// </summary>
        public static string IsGroup {
            get {
                return ResourceManager.GetString("IsGroup", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Is Masked.
        /// </summary>
        public static string IsMasked {
            get {
                return ResourceManager.GetString("IsMasked", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Isonas Reader.
        /// </summary>
        public static string Isonas_Reader {
            get {
                return ResourceManager.GetString("Isonas_Reader", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Isonas Readers.
        /// </summary>
        public static string IsonasReaders {
            get {
                return ResourceManager.GetString("IsonasReaders", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Use the following field to enter any Isonas Decentralized Access Control Reader IP that should be acknowledged by the software. After entering any isonas reader IP, the software will detect the reader and its configuration..
        /// </summary>
        public static string IsonasReadersText {
            get {
                return ResourceManager.GetString("IsonasReadersText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Isonos IP.
        /// </summary>
        public static string Isonos_Ip {
            get {
                return ResourceManager.GetString("Isonos_Ip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Issue.
        /// </summary>
        public static string Issue {
            get {
                return ResourceManager.GetString("Issue", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Issue Code Formatting.
        /// </summary>
        public static string Issue_Code_Formatting {
            get {
                return ResourceManager.GetString("Issue_Code_Formatting", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Issue Code Size.
        /// </summary>
        public static string Issue_Code_Size {
            get {
                return ResourceManager.GetString("Issue_Code_Size", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Issue Mobile Credential.
        /// </summary>
        public static string Issue_Mobile_Credential {
            get {
                return ResourceManager.GetString("Issue_Mobile_Credential", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Istar Mac Address Format.
        /// </summary>
        public static string Istar_Mac_Address_Format {
            get {
                return ResourceManager.GetString("Istar_Mac_Address_Format", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Italic.
        /// </summary>
        public static string Italic {
            get {
                return ResourceManager.GetString("Italic", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Item.
        /// </summary>
        public static string Item {
            get {
                return ResourceManager.GetString("Item", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Items.
        /// </summary>
        public static string Items {
            get {
                return ResourceManager.GetString("Items", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Items Editor.
        /// </summary>
        public static string Items_Editor {
            get {
                return ResourceManager.GetString("Items_Editor", resourceCulture);
            }
        }
    }
}
