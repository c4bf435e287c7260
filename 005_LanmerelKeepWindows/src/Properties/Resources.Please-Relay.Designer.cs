namespace Lanmerel.Keep.Windows.Properties {
    using System;
    
    
    public partial class Resources {

        public static string Please_confirm_that_the_email {
            get {
                return ResourceManager.GetString("Please_confirm_that_the_email", resourceCulture);
            }
        }
        
        public static string Please_confirm_your_password {
            get {
                return ResourceManager.GetString("Please_confirm_your_password", resourceCulture);
            }
        }
        
        public static string Please_enter_a_building_name {
            get {
                return ResourceManager.GetString("Please_enter_a_building_name", resourceCulture);
            }
        }

        public static string Please_enter_a_card_number {
            get {
                return ResourceManager.GetString("Please_enter_a_card_number", resourceCulture);
            }
        }
        
        public static string Please_enter_a_city {
            get {
                return ResourceManager.GetString("Please_enter_a_city", resourceCulture);
            }
        }
        
        public static string Please_enter_a_Client_Id {
            get {
                return ResourceManager.GetString("Please_enter_a_Client_Id", resourceCulture);
            }
        }
        
        public static string Please_enter_a_Client_Secret {
            get {
                return ResourceManager.GetString("Please_enter_a_Client_Secret", resourceCulture);
            }
        }
        
        public static string Please_enter_a_company_name {
            get {
                return ResourceManager.GetString("Please_enter_a_company_name", resourceCulture);
            }
        }
        
        public static string Please_Enter_a_Contact_Window {
            get {
                return ResourceManager.GetString("Please_Enter_a_Contact_Window", resourceCulture);
            }
        }
        
        public static string Please_enter_a_country {
            get {
                return ResourceManager.GetString("Please_enter_a_country", resourceCulture);
            }
        }
        
        public static string Please_enter_a_Customer_Id {
            get {
                return ResourceManager.GetString("Please_enter_a_Customer_Id", resourceCulture);
            }
        }
        
        public static string Please_enter_a_Default_Part_Number {
            get {
                return ResourceManager.GetString("Please_enter_a_Default_Part_Number", resourceCulture);
            }
        }
        
        public static string Please_enter_a_display_card_number {
            get {
                return ResourceManager.GetString("Please_enter_a_display_card_number", resourceCulture);
            }
        }

        public static string Please_enter_a_display_name {
            get {
                return ResourceManager.GetString("Please_enter_a_display_name", resourceCulture);
            }
        }
        
        public static string Please_enter_a_display_text {
            get {
                return ResourceManager.GetString("Please_enter_a_display_text", resourceCulture);
            }
        }
        
        public static string Please_enter_a_encoded_card_number {
            get {
                return ResourceManager.GetString("Please_enter_a_encoded_card_number", resourceCulture);
            }
        }
        
        public static string Please_enter_a_first_name {
            get {
                return ResourceManager.GetString("Please_enter_a_first_name", resourceCulture);
            }
        }
        
        public static string Please_Enter_a_Floor_Name {
            get {
                return ResourceManager.GetString("Please_Enter_a_Floor_Name", resourceCulture);
            }
        }
        
        public static string Please_enter_a_from_email {
            get {
                return ResourceManager.GetString("Please_enter_a_from_email", resourceCulture);
            }
        }
        
        public static string Please_enter_a_from_name {
            get {
                return ResourceManager.GetString("Please_enter_a_from_name", resourceCulture);
            }
        }
        
        public static string Please_enter_a_Grant_Type {
            get {
                return ResourceManager.GetString("Please_enter_a_Grant_Type", resourceCulture);
            }
        }

        public static string Please_enter_a_host_name {
            get {
                return ResourceManager.GetString("Please_enter_a_host_name", resourceCulture);
            }
        }
        
        public static string Please_enter_a_last_name {
            get {
                return ResourceManager.GetString("Please_enter_a_last_name", resourceCulture);
            }
        }
        
        public static string Please_enter_a_login_name {
            get {
                return ResourceManager.GetString("Please_enter_a_login_name", resourceCulture);
            }
        }
        
        public static string Please_enter_a_mac_address {
            get {
                return ResourceManager.GetString("Please_enter_a_mac_address", resourceCulture);
            }
        }
        
        public static string Please_enter_a_mailing_address {
            get {
                return ResourceManager.GetString("Please_enter_a_mailing_address", resourceCulture);
            }
        }
        
        public static string Please_enter_a_manager_level_equal_to_or_greater_than_0 {
            get {
                return ResourceManager.GetString("Please_enter_a_manager_level_equal_to_or_greater_than_0", resourceCulture);
            }
        }
        
        public static string Please_enter_a_message {
            get {
                return ResourceManager.GetString("Please_enter_a_message", resourceCulture);
            }
        }
        
        public static string Please_enter_a_message_template_long {
            get {
                return ResourceManager.GetString("Please_enter_a_message_template_long", resourceCulture);
            }
        }
        
        public static string Please_enter_a_message_template_short {
            get {
                return ResourceManager.GetString("Please_enter_a_message_template_short", resourceCulture);
            }
        }
        
        public static string Please_enter_a_name {
            get {
                return ResourceManager.GetString("Please_enter_a_name", resourceCulture);
            }
        }
        
        public static string Please_enter_a_new_password {
            get {
                return ResourceManager.GetString("Please_enter_a_new_password", resourceCulture);
            }
        }
        
        public static string Please_enter_a_non_negative_number {
            get {
                return ResourceManager.GetString("Please_enter_a_non_negative_number", resourceCulture);
            }
        }

        public static string Please_enter_a_one_time_password {
            get {
                return ResourceManager.GetString("Please_enter_a_one_time_password", resourceCulture);
            }
        }
        
        public static string Please_enter_a_partner_name {
            get {
                return ResourceManager.GetString("Please_enter_a_partner_name", resourceCulture);
            }
        }
        
        public static string Please_enter_a_passcode {
            get {
                return ResourceManager.GetString("Please_enter_a_passcode", resourceCulture);
            }
        }
        
        public static string Please_enter_a_password {
            get {
                return ResourceManager.GetString("Please_enter_a_password", resourceCulture);
            }
        }
        
        public static string Please_enter_a_phone_number {
            get {
                return ResourceManager.GetString("Please_enter_a_phone_number", resourceCulture);
            }
        }
        
        public static string Please_enter_a_PIN {
            get {
                return ResourceManager.GetString("Please_enter_a_PIN", resourceCulture);
            }
        }
        
        public static string Please_enter_a_purchase_order {
            get {
                return ResourceManager.GetString("Please_enter_a_purchase_order", resourceCulture);
            }
        }
        
        public static string Please_enter_a_serial_number {
            get {
                return ResourceManager.GetString("Please_enter_a_serial_number", resourceCulture);
            }
        }
        
        public static string Please_enter_a_server_address {
            get {
                return ResourceManager.GetString("Please_enter_a_server_address", resourceCulture);
            }
        }
        
        public static string Please_enter_a_SMTP_host {
            get {
                return ResourceManager.GetString("Please_enter_a_SMTP_host", resourceCulture);
            }
        }
        
        public static string Please_enter_a_state_province {
            get {
                return ResourceManager.GetString("Please_enter_a_state_province", resourceCulture);
            }
        }
        
        public static string Please_enter_a_street {
            get {
                return ResourceManager.GetString("Please_enter_a_street", resourceCulture);
            }
        }
        
        public static string Please_enter_a_url {
            get {
                return ResourceManager.GetString("Please_enter_a_url", resourceCulture);
            }
        }
        
        public static string Please_enter_a_user_name {
            get {
                return ResourceManager.GetString("Please_enter_a_user_name", resourceCulture);
            }
        }
        
        public static string Please_enter_a_valid_email_address {
            get {
                return ResourceManager.GetString("Please_enter_a_valid_email_address", resourceCulture);
            }
        }
        
        public static string Please_enter_a_valid_hex_value {
            get {
                return ResourceManager.GetString("Please_enter_a_valid_hex_value", resourceCulture);
            }
        }
        
        public static string Please_enter_a_valid_host_name {
            get {
                return ResourceManager.GetString("Please_enter_a_valid_host_name", resourceCulture);
            }
        }
        
        public static string Please_enter_a_valid_moniker {
            get {
                return ResourceManager.GetString("Please_enter_a_valid_moniker", resourceCulture);
            }
        }
        
        public static string Please_enter_a_valid_number_between_1_and_3 {
            get {
                return ResourceManager.GetString("Please_enter_a_valid_number_between_1_and_3", resourceCulture);
            }
        }
        
        public static string Please_enter_a_valid_password {
            get {
                return ResourceManager.GetString("Please_enter_a_valid_password", resourceCulture);
            }
        }
        
        public static string Please_enter_a_valid_phone_number {
            get {
                return ResourceManager.GetString("Please_enter_a_valid_phone_number", resourceCulture);
            }
        }
        
        public static string Please_enter_a_valid_server_address {
            get {
                return ResourceManager.GetString("Please_enter_a_valid_server_address", resourceCulture);
            }
        }
        
        public static string Please_enter_a_valid_url {
            get {
                return ResourceManager.GetString("Please_enter_a_valid_url", resourceCulture);
            }
        }
        
        public static string Please_enter_a_valid_year_between {
            get {
                return ResourceManager.GetString("Please_enter_a_valid_year_between", resourceCulture);
            }
        }
        
        public static string Please_enter_a_value {
            get {
                return ResourceManager.GetString("Please_enter_a_value", resourceCulture);
            }
        }
        
        public static string Please_enter_a_value_between_0_and_256 {
            get {
                return ResourceManager.GetString("Please_enter_a_value_between_0_and_256", resourceCulture);
            }
        }
        
        public static string Please_enter_a_value_between_0_to_128 {
            get {
                return ResourceManager.GetString("Please_enter_a_value_between_0_to_128", resourceCulture);
            }
        }
        
        public static string Please_enter_a_value_between_0_to_15 {
            get {
                return ResourceManager.GetString("Please_enter_a_value_between_0_to_15", resourceCulture);
            }
        }
        
        public static string Please_enter_a_value_between_0_to_255 {
            get {
                return ResourceManager.GetString("Please_enter_a_value_between_0_to_255", resourceCulture);
            }
        }
        
        public static string Please_enter_a_value_between_0_to_31 {
            get {
                return ResourceManager.GetString("Please_enter_a_value_between_0_to_31", resourceCulture);
            }
        }
        
        public static string Please_enter_a_value_between_0_to_32000 {
            get {
                return ResourceManager.GetString("Please_enter_a_value_between_0_to_32000", resourceCulture);
            }
        }
        
        public static string Please_enter_a_value_between_0_to_9 {
            get {
                return ResourceManager.GetString("Please_enter_a_value_between_0_to_9", resourceCulture);
            }
        }
        
        public static string Please_enter_a_value_between_1_to_2_or_negative_1_to_use_the_same_time_as_the_strike_time {
            get {
                return ResourceManager.GetString("Please_enter_a_value_between_1_to_2_or_negative_1_to_use_the_same_time_as_the_strik" +
                        "e_time", resourceCulture);
            }
        }
        
        public static string Please_enter_a_value_between_5_and_3600 {
            get {
                return ResourceManager.GetString("Please_enter_a_value_between_5_and_3600", resourceCulture);
            }
        }
        
        public static string Please_enter_a_value_greater_than_0 {
            get {
                return ResourceManager.GetString("Please_enter_a_value_greater_than_0", resourceCulture);
            }
        }
        
        public static string Please_enter_a_value_greater_than_or_equal_to_0 {
            get {
                return ResourceManager.GetString("Please_enter_a_value_greater_than_or_equal_to_0", resourceCulture);
            }
        }
        
        public static string Please_enter_a_value_that_is_less_than_365 {
            get {
                return ResourceManager.GetString("Please_enter_a_value_that_is_less_than_365", resourceCulture);
            }
        }
        
        public static string Please_enter_a_zip_postal_code {
            get {
                return ResourceManager.GetString("Please_enter_a_zip_postal_code", resourceCulture);
            }
        }
        
        public static string Please_enter_an_acknowledgement_comment {
            get {
                return ResourceManager.GetString("Please_enter_an_acknowledgement_comment", resourceCulture);
            }
        }
        
        public static string Please_enter_an_application_name {
            get {
                return ResourceManager.GetString("Please_enter_an_application_name", resourceCulture);
            }
        }
        
        public static string Please_enter_an_email_address {
            get {
                return ResourceManager.GetString("Please_enter_an_email_address", resourceCulture);
            }
        }
        
        public static string Please_enter_an_instance_name {
            get {
                return ResourceManager.GetString("Please_enter_an_instance_name", resourceCulture);
            }
        }
        
        public static string Please_enter_an_ip_address {
            get {
                return ResourceManager.GetString("Please_enter_an_ip_address", resourceCulture);
            }
        }
        
        public static string Please_enter_Group_Attribute_Names {
            get {
                return ResourceManager.GetString("Please_enter_Group_Attribute_Names", resourceCulture);
            }
        }
        
        public static string Please_enter_Group_Mappings {
            get {
                return ResourceManager.GetString("Please_enter_Group_Mappings", resourceCulture);
            }
        }

        public static string Please_enter_non_empty_Group_Mappings_key {
            get {
                return ResourceManager.GetString("Please_enter_non-empty_Group_Mappings_key", resourceCulture);
            }
        }
        
        public static string Please_enter_your_MAC_Address_in_the_following_format_XX_XX_XX_XX_XX_XX {
            get {
                return ResourceManager.GetString("Please_enter_your_MAC_Address_in_the_following_format_XX_XX_XX_XX_XX_XX", resourceCulture);
            }
        }
        
        public static string Please_enter_your_old_password {
            get {
                return ResourceManager.GetString("Please_enter_your_old_password", resourceCulture);
            }
        }
        
        public static string Please_enter_your_serial_number_in_the_following_format {
            get {
                return ResourceManager.GetString("Please_enter_your_serial_number_in_the_following_format", resourceCulture);
            }
        }
        
        public static string Please_filter_a_reader {
            get {
                return ResourceManager.GetString("Please_filter_a_reader", resourceCulture);
            }
        }
        
        public static string Please_filter_an_event_type {
            get {
                return ResourceManager.GetString("Please_filter_an_event_type", resourceCulture);
            }
        }
        
        public static string Please_increase_user_range {
            get {
                return ResourceManager.GetString("Please_increase_user_range", resourceCulture);
            }
        }
        
        public static string Please_provide_a_valid_Base64_encoded_certificate {
            get {
                return ResourceManager.GetString("Please_provide_a_valid_Base64_encoded_certificate", resourceCulture);
            }
        }
        
        public static string Please_provide_a_valid_single_sign_on_service_URL {
            get {
                return ResourceManager.GetString("Please_provide_a_valid_single_sign_on_service_URL", resourceCulture);
            }
        }
        
        public static string Please_Read_the_following_license {
            get {
                return ResourceManager.GetString("Please_Read_the_following_license", resourceCulture);
            }
        }
        
        public static string Please_scan_a_card_on_an_aptiQ_MT20_reader_This_will_import_the_hex_value_and_card_number_if_its_supported {
            get {
                return ResourceManager.GetString("Please_scan_a_card_on_an_aptiQ_MT20_reader_This_will_import_the_hex_value_and_card_n" +
                        "umber_if_its_supported", resourceCulture);
            }
        }
        
        public static string Please_select_a_badge_type {
            get {
                return ResourceManager.GetString("Please_select_a_badge_type", resourceCulture);
            }
        }
        
        public static string Please_Select_A_BadgeType {
            get {
                return ResourceManager.GetString("Please_Select_A_BadgeType", resourceCulture);
            }
        }

        public static string Please_select_a_bosch_service {
            get {
                return ResourceManager.GetString("Please_select_a_bosch_service", resourceCulture);
            }
        }
        
        public static string Please_select_a_controller {
            get {
                return ResourceManager.GetString("Please_select_a_controller", resourceCulture);
            }
        }
        
        public static string Please_select_a_custom_form {
            get {
                return ResourceManager.GetString("Please_select_a_custom_form", resourceCulture);
            }
        }
        
        public static string Please_select_a_feature {
            get {
                return ResourceManager.GetString("Please_select_a_feature", resourceCulture);
            }
        }
        
        public static string Please_select_a_feature_package_before_saving_license_with_an_instance_feature_assigned {
            get {
                return ResourceManager.GetString("Please_select_a_feature_package_before_saving_license_with_an_instance_feature_assi" +
                        "gned", resourceCulture);
            }
        }
        
        public static string Please_select_a_flag {
            get {
                return ResourceManager.GetString("Please_select_a_flag", resourceCulture);
            }
        }
        
        public static string Please_select_a_host {
            get {
                return ResourceManager.GetString("Please_select_a_host", resourceCulture);
            }
        }
        
        public static string Please_select_a_panel {
            get {
                return ResourceManager.GetString("Please_select_a_panel", resourceCulture);
            }
        }
        
        public static string Please_select_a_person {
            get {
                return ResourceManager.GetString("Please_select_a_person", resourceCulture);
            }
        }
        
        public static string Please_select_a_person_who_will_be_associated_to_this_user {
            get {
                return ResourceManager.GetString("Please_select_a_person_who_will_be_associated_to_this_user", resourceCulture);
            }
        }
        
        public static string Please_select_a_property {
            get {
                return ResourceManager.GetString("Please_select_a_property", resourceCulture);
            }
        }
        
        public static string Please_select_a_reader {
            get {
                return ResourceManager.GetString("Please_select_a_reader", resourceCulture);
            }
        }
        
        public static string Please_select_a_schedule {
            get {
                return ResourceManager.GetString("Please_select_a_schedule", resourceCulture);
            }
        }
        
        public static string Please_select_a_service_container {
            get {
                return ResourceManager.GetString("Please_select_a_service_container", resourceCulture);
            }
        }
        
        public static string Please_select_a_tag {
            get {
                return ResourceManager.GetString("Please_select_a_tag", resourceCulture);
            }
        }
        
        public static string Please_select_an_access_level {
            get {
                return ResourceManager.GetString("Please_select_an_access_level", resourceCulture);
            }
        }
        
        public static string Please_select_an_access_method {
            get {
                return ResourceManager.GetString("Please_select_an_access_method", resourceCulture);
            }
        }
        
        public static string Please_select_an_application {
            get {
                return ResourceManager.GetString("Please_select_an_application", resourceCulture);
            }
        }
        
        public static string Please_select_an_area {
            get {
                return ResourceManager.GetString("Please_select_an_area", resourceCulture);
            }
        }
        
        public static string Please_select_an_attendee {
            get {
                return ResourceManager.GetString("Please_select_an_attendee", resourceCulture);
            }
        }
        
        public static string Please_select_an_authority {
            get {
                return ResourceManager.GetString("Please_select_an_authority", resourceCulture);
            }
        }
        
        public static string Please_select_an_editor {
            get {
                return ResourceManager.GetString("Please_select_an_editor", resourceCulture);
            }
        }
        
        public static string Please_select_an_elevator_access_level {
            get {
                return ResourceManager.GetString("Please_select_an_elevator_access_level", resourceCulture);
            }
        }
        
        public static string Please_select_an_elevator_input_downstream {
            get {
                return ResourceManager.GetString("Please_select_an_elevator_input_downstream", resourceCulture);
            }
        }
        
        public static string Please_select_an_elevator_output_downstream {
            get {
                return ResourceManager.GetString("Please_select_an_elevator_output_downstream", resourceCulture);
            }
        }
        
        public static string Please_select_an_event {
            get {
                return ResourceManager.GetString("Please_select_an_event", resourceCulture);
            }
        }
        
        public static string Please_select_an_event_type_to_display_available_queries {
            get {
                return ResourceManager.GetString("Please_select_an_event_type_to_display_available_queries", resourceCulture);
            }
        }
        
        public static string Please_select_an_item {
            get {
                return ResourceManager.GetString("Please_select_an_item", resourceCulture);
            }
        }
        
        public static string Please_select_an_object_type {
            get {
                return ResourceManager.GetString("Please_select_an_object_type", resourceCulture);
            }
        }
        
        public static string Please_select_at_least_one_flag {
            get {
                return ResourceManager.GetString("Please_select_at_least_one_flag", resourceCulture);
            }
        }

        public static string please_select_the_format_you_would_like_to_export_this_report_to {
            get {
                return ResourceManager.GetString("please_select_the_format_you_would_like_to_export_this_report_to", resourceCulture);
            }
        }
        
        public static string Please_select_valid_mapping_values {
            get {
                return ResourceManager.GetString("Please_select_valid_mapping_values", resourceCulture);
            }
        }
        
        public static string Point {
            get {
                return ResourceManager.GetString("Point", resourceCulture);
            }
        }
        
        public static string Point_Bypassed {
            get {
                return ResourceManager.GetString("Point_Bypassed", resourceCulture);
            }
        }

        public static string Point_Faulted {
            get {
                return ResourceManager.GetString("Point_Faulted", resourceCulture);
            }
        }
        
        public static string Point_Number {
            get {
                return ResourceManager.GetString("Point_Number", resourceCulture);
            }
        }
        
        public static string Points {
            get {
                return ResourceManager.GetString("Points", resourceCulture);
            }
        }
        
        public static string Port {
            get {
                return ResourceManager.GetString("Port", resourceCulture);
            }
        }
        
        public static string Port_Number {
            get {
                return ResourceManager.GetString("Port_Number", resourceCulture);
            }
        }
        
        public static string Port_Tool_Tip {
            get {
                return ResourceManager.GetString("Port_Tool_Tip", resourceCulture);
            }
        }
        
        public static string Portrait {
            get {
                return ResourceManager.GetString("Portrait", resourceCulture);
            }
        }
        
        public static string Post {
            get {
                return ResourceManager.GetString("Post", resourceCulture);
            }
        }
        
        public static string Post_Seconds {
            get {
                return ResourceManager.GetString("Post_Seconds", resourceCulture);
            }
        }
        
        public static string Potential_Contact {
            get {
                return ResourceManager.GetString("Potential_Contact", resourceCulture);
            }
        }

        public static string Power_Alarm {
            get {
                return ResourceManager.GetString("Power_Alarm", resourceCulture);
            }
        }
        
        public static string Power_Status {
            get {
                return ResourceManager.GetString("Power_Status", resourceCulture);
            }
        }
        
        public static string Pre {
            get {
                return ResourceManager.GetString("Pre", resourceCulture);
            }
        }
        
        public static string Pre_Defined_Acknowledgements {
            get {
                return ResourceManager.GetString("Pre-Defined_Acknowledgements", resourceCulture);
            }
        }
        
        public static string Pre_Seconds {
            get {
                return ResourceManager.GetString("Pre_Seconds", resourceCulture);
            }
        }

        public static string Preferences {
            get {
                return ResourceManager.GetString("Preferences", resourceCulture);
            }
        }
        
        public static string Preferred_Cars {
            get {
                return ResourceManager.GetString("Preferred_Cars", resourceCulture);
            }
        }
        
        public static string Preperaing_to_Close {
            get {
                return ResourceManager.GetString("Preperaing_to_Close", resourceCulture);
            }
        }
        
        public static string Preserve_Cards {
            get {
                return ResourceManager.GetString("Preserve_Cards", resourceCulture);
            }
        }
        
        public static string Preserve_Cards_Tool_Tip {
            get {
                return ResourceManager.GetString("Preserve_Cards_Tool_Tip", resourceCulture);
            }
        }
        
        public static string Previously_Assigned_Cards {
            get {
                return ResourceManager.GetString("Previously_Assigned_Cards", resourceCulture);
            }
        }

        public static string Print {
            get {
                return ResourceManager.GetString("Print", resourceCulture);
            }
        }
        
        public static string Priority {
            get {
                return ResourceManager.GetString("Priority", resourceCulture);
            }
        }
        
        public static string Priority_Legend {
            get {
                return ResourceManager.GetString("Priority_Legend", resourceCulture);
            }
        }
        
        public static string Privacy {
            get {
                return ResourceManager.GetString("Privacy", resourceCulture);
            }
        }
        
        public static string Procedure {
            get {
                return ResourceManager.GetString("Procedure", resourceCulture);
            }
        }
        
        public static string Procedures {
            get {
                return ResourceManager.GetString("Procedures", resourceCulture);
            }
        }

        public static string Product_Code {
            get {
                return ResourceManager.GetString("Product_Code", resourceCulture);
            }
        }
        
        public static string Project {
            get {
                return ResourceManager.GetString("Project", resourceCulture);
            }
        }
        
        public static string Projects {
            get {
                return ResourceManager.GetString("Projects", resourceCulture);
            }
        }
        
        public static string Projects_List_Report {
            get {
                return ResourceManager.GetString("Projects_List_Report", resourceCulture);
            }
        }
        
        public static string Promote_Demo_ENTERPRISE {
            get {
                return ResourceManager.GetString("Promote_Demo_ENTERPRISE", resourceCulture);
            }
        }
        
        public static string Promote_Demo_STANDARD {
            get {
                return ResourceManager.GetString("Promote_Demo_STANDARD", resourceCulture);
            }
        }
        
        public static string Promote_Standard_Enterprise {
            get {
                return ResourceManager.GetString("Promote_Standard_Enterprise", resourceCulture);
            }
        }
        
        public static string Prompt_When_Clossing_Client {
            get {
                return ResourceManager.GetString("Prompt_When_Clossing_Client", resourceCulture);
            }
        }
        
        public static string Properties {
            get {
                return ResourceManager.GetString("Properties", resourceCulture);
            }
        }
        
        public static string Property {
            get {
                return ResourceManager.GetString("Property", resourceCulture);
            }
        }

        public static string Property_naming_convention_used_to_store_the_custom_forms_data_For_developers {
            get {
                return ResourceManager.GetString("Property_naming_convention_used_to_store_the_custom_forms_data_For_developers", resourceCulture);
            }
        }
        
        public static string Prox_Config {
            get {
                return ResourceManager.GetString("Prox_Config", resourceCulture);
            }
        }
        
        public static string Public_Key {
            get {
                return ResourceManager.GetString("Public_Key", resourceCulture);
            }
        }
        
        public static string Publish {
            get {
                return ResourceManager.GetString("Publish", resourceCulture);
            }
        }
        
        public static string Publish_On_Event {
            get {
                return ResourceManager.GetString("Publish_On_Event", resourceCulture);
            }
        }
        
        public static string Publish_On_Event_ToolTip {
            get {
                return ResourceManager.GetString("Publish_On_Event_ToolTip", resourceCulture);
            }
        }
        
        public static string Pulse {
            get {
                return ResourceManager.GetString("Pulse", resourceCulture);
            }
        }
        
        public static string Pulse_Connected_Reader {
            get {
                return ResourceManager.GetString("Pulse_Connected_Reader", resourceCulture);
            }
        }
        
        public static string Pulse_Elevator_Reader {
            get {
                return ResourceManager.GetString("Pulse_Elevator_Reader", resourceCulture);
            }
        }

        public static string Purchase_History {
            get {
                return ResourceManager.GetString("Purchase_History", resourceCulture);
            }
        }
        
        public static string Purchase_Order {
            get {
                return ResourceManager.GetString("Purchase_Order", resourceCulture);
            }
        }
        
        public static string Purchase_Order_Quote {
            get {
                return ResourceManager.GetString("Purchase_Order_Quote", resourceCulture);
            }
        }
        
        public static string Push_Controller_Database {
            get {
                return ResourceManager.GetString("Push_Controller_Database", resourceCulture);
            }
        }
        
        public static string QR_Code {
            get {
                return ResourceManager.GetString("QR_Code", resourceCulture);
            }
        }
        
        public static string QR_Login {
            get {
                return ResourceManager.GetString("QR_Login", resourceCulture);
            }
        }

        public static string QR_Login_Timeout {
            get {
                return ResourceManager.GetString("QR_Login_Timeout", resourceCulture);
            }
        }
        
        public static string QR_Timeout_Message {
            get {
                return ResourceManager.GetString("QR_Timeout_Message", resourceCulture);
            }
        }
        
        public static string Quantity {
            get {
                return ResourceManager.GetString("Quantity", resourceCulture);
            }
        }
        
        public static string Query {
            get {
                return ResourceManager.GetString("Query", resourceCulture);
            }
        }
        
        public static string Query_Tool_Tip {
            get {
                return ResourceManager.GetString("Query_Tool_Tip", resourceCulture);
            }
        }
        
        public static string Question_Mark {
            get {
                return ResourceManager.GetString("Question_Mark", resourceCulture);
            }
        }
        
        public static string Queue_Uri {
            get {
                return ResourceManager.GetString("Queue_Uri", resourceCulture);
            }
        }
        
        public static string Quick_Print {
            get {
                return ResourceManager.GetString("Quick_Print", resourceCulture);
            }
        }
        
        public static string Random {
            get {
                return ResourceManager.GetString("Random", resourceCulture);
            }
        }
        
        public static string Randomize_Every_KeyPress {
            get {
                return ResourceManager.GetString("Randomize_Every_KeyPress", resourceCulture);
            }
        }
        
        public static string Reactivate_All_Cards {
            get {
                return ResourceManager.GetString("Reactivate_All_Cards", resourceCulture);
            }
        }
        
        public static string Read {
            get {
                return ResourceManager.GetString("Read", resourceCulture);
            }
        }

        public static string Read_Only {
            get {
                return ResourceManager.GetString("Read_Only", resourceCulture);
            }
        }
        
        public static string Reader {
            get {
                return ResourceManager.GetString("Reader", resourceCulture);
            }
        }
        
        public static string Reader_Firmware {
            get {
                return ResourceManager.GetString("Reader_Firmware", resourceCulture);
            }
        }
        
        public static string Reader_Information {
            get {
                return ResourceManager.GetString("Reader_Information", resourceCulture);
            }
        }
        
        public static string Reader_Links {
            get {
                return ResourceManager.GetString("Reader_Links", resourceCulture);
            }
        }
        
        public static string Reader_Mode {
            get {
                return ResourceManager.GetString("Reader_Mode", resourceCulture);
            }
        }
        
        public static string Reader_Summary_Report {
            get {
                return ResourceManager.GetString("Reader_Summary_Report", resourceCulture);
            }
        }

        public static string Reader_Type {
            get {
                return ResourceManager.GetString("Reader_Type", resourceCulture);
            }
        }
        
        public static string Reader_Type_change_to {
            get {
                return ResourceManager.GetString("Reader_Type_change_to", resourceCulture);
            }
        }
        
        public static string Readers {
            get {
                return ResourceManager.GetString("Readers", resourceCulture);
            }
        }
        
        public static string Readers_List_Report {
            get {
                return ResourceManager.GetString("Readers_List_Report", resourceCulture);
            }
        }
        
        public static string RearSide {
            get {
                return ResourceManager.GetString("RearSide", resourceCulture);
            }
        }
        
        public static string Reason_For_Restriction {
            get {
                return ResourceManager.GetString("Reason_For_Restriction", resourceCulture);
            }
        }
        
        public static string Reassign_User {
            get {
                return ResourceManager.GetString("Reassign_User", resourceCulture);
            }
        }
        
        public static string Reboot_Controller {
            get {
                return ResourceManager.GetString("Reboot_Controller", resourceCulture);
            }
        }

        public static string Recipient {
            get {
                return ResourceManager.GetString("Recipient", resourceCulture);
            }
        }
        
        public static string Recipient_From_Event {
            get {
                return ResourceManager.GetString("Recipient_From_Event", resourceCulture);
            }
        }
        
        public static string Recipients {
            get {
                return ResourceManager.GetString("Recipients", resourceCulture);
            }
        }
        
        public static string Record_Rex_Events {
            get {
                return ResourceManager.GetString("Record_Rex_Events", resourceCulture);
            }
        }
        
        public static string Recurrence_Pattern {
            get {
                return ResourceManager.GetString("Recurrence_Pattern", resourceCulture);
            }
        }
        
        public static string Recurs_every {
            get {
                return ResourceManager.GetString("Recurs_every", resourceCulture);
            }
        }
        
        public static string Red {
            get {
                return ResourceManager.GetString("Red", resourceCulture);
            }
        }

        public static string Refresh {
            get {
                return ResourceManager.GetString("Refresh", resourceCulture);
            }
        }
        
        public static string Refresh_In {
            get {
                return ResourceManager.GetString("Refresh_In", resourceCulture);
            }
        }
        
        public static string Refresh_Tooltip {
            get {
                return ResourceManager.GetString("Refresh_Tooltip", resourceCulture);
            }
        }
        
        public static string Region {
            get {
                return ResourceManager.GetString("Region", resourceCulture);
            }
        }

        public static string Regular {
            get {
                return ResourceManager.GetString("Regular", resourceCulture);
            }
        }
        
        public static string Relative_Date {
            get {
                return ResourceManager.GetString("Relative_Date", resourceCulture);
            }
        }
        
        public static string Relative_Date_Scheduled_Report {
            get {
                return ResourceManager.GetString("Relative_Date_Scheduled_Report", resourceCulture);
            }
        }
        
        public static string Relay_Interval {
            get {
                return ResourceManager.GetString("Relay_Interval", resourceCulture);
            }
        }
        
        public static string Relay_Settings {
            get {
                return ResourceManager.GetString("Relay_Settings", resourceCulture);
            }
        }
    }
}
