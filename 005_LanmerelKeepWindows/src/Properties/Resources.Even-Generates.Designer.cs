namespace Lanmerel.Keep.Windows.Properties {
    using System;
    
    
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    public partial class Resources {
        
        /// <summary>
        ///   Looks up a localized string similar to Even Parity Starting Bit.
        /// </summary>
        public static string Even_Parity_Starting_Bit {
            get {
                return ResourceManager.GetString("Even_Parity_Starting_Bit", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Evening.
        /// </summary>
        public static string Evening {
            get {
                return ResourceManager.GetString("Evening", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Event.
        /// </summary>
        public static string Event {
            get {
                return ResourceManager.GetString("Event", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Event And Alarm Monitoring.
        /// </summary>
        public static string Event_And_Alarm_Monitoring {
            get {
                return ResourceManager.GetString("Event_And_Alarm_Monitoring", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Event Archives.
        /// </summary>
        public static string Event_Archives {
            get {
                return ResourceManager.GetString("Event_Archives", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Event Definitions.
        /// </summary>
        public static string Event_Definitions {
            get {
                return ResourceManager.GetString("Event_Definitions", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Event Destinations.
        /// </summary>
        public static string Event_Destinations {
            get {
                return ResourceManager.GetString("Event_Destinations", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Event History.
        /// </summary>
        public static string Event_History {
            get {
                return ResourceManager.GetString("Event_History", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Event History Report.
        /// </summary>
        public static string Event_History_Report {
            get {
                return ResourceManager.GetString("Event_History_Report", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Event History will only show events for selected sources.
        /// </summary>
        public static string Event_History_will_only_show_events_for_selected_sources {
            get {
                return ResourceManager.GetString("Event_History_will_only_show_events_for_selected_sources", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Event Management.
        /// </summary>
        public static string Event_Management {
            get {
                return ResourceManager.GetString("Event_Management", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Event Message.
        /// </summary>
        public static string Event_Message {
            get {
                return ResourceManager.GetString("Event_Message", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Event Playback Configuration.
        /// </summary>
        public static string Event_Playback_Configuration {
            get {
                return ResourceManager.GetString("Event_Playback_Configuration", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Event Publishing Settings.
        /// </summary>
        public static string Event_Publishing_Settings {
            get {
                return ResourceManager.GetString("Event_Publishing_Settings", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Event Sources.
        /// </summary>
        public static string Event_Sources {
            get {
                return ResourceManager.GetString("Event_Sources", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Event Type.
        /// </summary>
        public static string Event_Type {
            get {
                return ResourceManager.GetString("Event_Type", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Event Types.
        /// </summary>
        public static string Event_Types {
            get {
                return ResourceManager.GetString("Event_Types", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Event Types List.
        /// </summary>
        public static string Event_Types_List_Report {
            get {
                return ResourceManager.GetString("Event_Types_List_Report", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Event types to override with this alarm definition.
        /// </summary>
        public static string Event_types_to_override_with_this_alarm_definition {
            get {
                return ResourceManager.GetString("Event_types_to_override_with_this_alarm_definition", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Events.
        /// </summary>
        public static string Events {
            get {
                return ResourceManager.GetString("Events", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Every.
        /// </summary>
        public static string Every {
            get {
                return ResourceManager.GetString("Every", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Every # Months.
        /// </summary>
        public static string Every___Months {
            get {
                return ResourceManager.GetString("Every_#_Months", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Every month on the.
        /// </summary>
        public static string Every_month_on_the {
            get {
                return ResourceManager.GetString("Every_month_on_the", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Exact Expiry.
        /// </summary>
        public static string Exact_Expiry {
            get {
                return ResourceManager.GetString("Exact_Expiry", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Example.
        /// </summary>
        public static string Example {
            get {
                return ResourceManager.GetString("Example", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Example: 2 Hours 20 Minutes 5 Hours 3 Days 4 Weeks 2 Months 1 Year.
        /// </summary>
        public static string Example_2_Hours_20_Minutes_5_Hours_3_Days_4_Weeks_2_Months_1_Year {
            get {
                return ResourceManager.GetString("Example_2_Hours_20_Minutes_5_Hours_3_Days_4_Weeks_2_Months_1_Year", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Example: 20 Minutes 5 Hours 3 Days 4 Weeks 2 Months 1 Year.
        /// </summary>
        public static string Example_20_Minutes_5_Hours_3_Days_4_Weeks_2_Months_1_Year {
            get {
                return ResourceManager.GetString("Example_20_Minutes_5_Hours_3_Days_4_Weeks_2_Months_1_Year", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Exception Type.
        /// </summary>
        public static string Exception_Type {
            get {
                return ResourceManager.GetString("Exception_Type", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Exchange.
        /// </summary>
        public static string Exchange {
            get {
                return ResourceManager.GetString("Exchange", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Exchange Configuration.
        /// </summary>
        public static string Exchange_Configuration {
            get {
                return ResourceManager.GetString("Exchange_Configuration", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Exchange Information.
        /// </summary>
        public static string Exchange_Information {
            get {
                return ResourceManager.GetString("Exchange_Information", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Exchange Number.
        /// </summary>
        public static string Exchange_Number {
            get {
                return ResourceManager.GetString("Exchange_Number", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Exchanges.
        /// </summary>
        public static string Exchanges {
            get {
                return ResourceManager.GetString("Exchanges", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Execute.
        /// </summary>
        public static string Execute {
            get {
                return ResourceManager.GetString("Execute", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Execute Procedure.
        /// </summary>
        public static string Execute_Procedure {
            get {
                return ResourceManager.GetString("Execute_Procedure", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Execute Procedures.
        /// </summary>
        public static string Execute_Procedures {
            get {
                return ResourceManager.GetString("Execute_Procedures", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Existing Bosch Users will be overwritten would you like to continue?.
        /// </summary>
        public static string Existing_Bosch_Users_will_be_overwritten_would_you_like_to_continue {
            get {
                return ResourceManager.GetString("Existing_Bosch_Users_will_be_overwritten_would_you_like_to_continue", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Exit.
        /// </summary>
        public static string Exit {
            get {
                return ResourceManager.GetString("Exit", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Exit Delay.
        /// </summary>
        public static string Exit_Delay {
            get {
                return ResourceManager.GetString("Exit_Delay", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Expired.
        /// </summary>
        public static string Expired {
            get {
                return ResourceManager.GetString("Expired", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Expires After.
        /// </summary>
        public static string Expires_After {
            get {
                return ResourceManager.GetString("Expires_After", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Expires after cannot be less than now.
        /// </summary>
        public static string Expires_after_cannot_be_less_than_now {
            get {
                return ResourceManager.GetString("Expires_after_cannot_be_less_than_now", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Expires Before.
        /// </summary>
        public static string Expires_Before {
            get {
                return ResourceManager.GetString("Expires_Before", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Expires On.
        /// </summary>
        public static string Expires_On {
            get {
                return ResourceManager.GetString("Expires_On", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Expires On Days.
        /// </summary>
        public static string Expires_On_Days {
            get {
                return ResourceManager.GetString("Expires_On_Days", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Expiring Between.
        /// </summary>
        public static string Expiring_Between {
            get {
                return ResourceManager.GetString("Expiring_Between", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Expiring Cards.
        /// </summary>
        public static string Expiring_Cards {
            get {
                return ResourceManager.GetString("Expiring_Cards", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Expiring Cards Count.
        /// </summary>
        public static string Expiring_Cards_Count {
            get {
                return ResourceManager.GetString("Expiring_Cards_Count", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Expiring Cards Report.
        /// </summary>
        public static string Expiring_Cards_Report {
            get {
                return ResourceManager.GetString("Expiring_Cards_Report", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Expiry Date cannot be earlier than the current date.
        /// </summary>
        public static string ExpiryDate_Error {
            get {
                return ResourceManager.GetString("ExpiryDate_Error", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Export.
        /// </summary>
        public static string Export {
            get {
                return ResourceManager.GetString("Export", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Export a document.
        /// </summary>
        public static string Export_a_document {
            get {
                return ResourceManager.GetString("Export_a_document", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Export Clip.
        /// </summary>
        public static string Export_Clip {
            get {
                return ResourceManager.GetString("Export_Clip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Exporting.
        /// </summary>
        public static string Exporting {
            get {
                return ResourceManager.GetString("Exporting", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Expression.
        /// </summary>
        public static string Expression {
            get {
                return ResourceManager.GetString("Expression", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Expression Editor.
        /// </summary>
        public static string Expression_Editor {
            get {
                return ResourceManager.GetString("Expression_Editor", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Expressions.
        /// </summary>
        public static string Expressions {
            get {
                return ResourceManager.GetString("Expressions", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Extend.
        /// </summary>
        public static string Extend {
            get {
                return ResourceManager.GetString("Extend", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Extend All.
        /// </summary>
        public static string Extend_All {
            get {
                return ResourceManager.GetString("Extend_All", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Extend Cards Expiry.
        /// </summary>
        public static string Extend_Cards_Expiry {
            get {
                return ResourceManager.GetString("Extend_Cards_Expiry", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Extended Access.
        /// </summary>
        public static string Extended_Access {
            get {
                return ResourceManager.GetString("Extended_Access", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Extended Grant Access Time.
        /// </summary>
        public static string Extended_Grant_Access_Time {
            get {
                return ResourceManager.GetString("Extended_Grant_Access_Time", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Extending Expiry Date.
        /// </summary>
        public static string Extending_Expiry_Date {
            get {
                return ResourceManager.GetString("Extending_Expiry_Date", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to External Picture.
        /// </summary>
        public static string External_Picture {
            get {
                return ResourceManager.GetString("External_Picture", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Extra Black.
        /// </summary>
        public static string Extra_Black {
            get {
                return ResourceManager.GetString("Extra_Black", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Extra Bold.
        /// </summary>
        public static string Extra_Bold {
            get {
                return ResourceManager.GetString("Extra_Bold", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Extra Light.
        /// </summary>
        public static string Extra_Light {
            get {
                return ResourceManager.GetString("Extra_Light", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Extreme.
        /// </summary>
        public static string Extreme {
            get {
                return ResourceManager.GetString("Extreme", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to F2F.
        /// </summary>
        public static string F2F {
            get {
                return ResourceManager.GetString("F2F", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Face Activation Distance.
        /// </summary>
        public static string Face_Activation_Distance {
            get {
                return ResourceManager.GetString("Face_Activation_Distance", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Face Recognition.
        /// </summary>
        public static string Face_Recognition {
            get {
                return ResourceManager.GetString("Face_Recognition", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Face Recognition and AccessCard.
        /// </summary>
        public static string Face_Recognition_And_AccessCard {
            get {
                return ResourceManager.GetString("Face_Recognition_And_AccessCard", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Face Recognition and Keypad.
        /// </summary>
        public static string Face_Recognition_And_Keypad {
            get {
                return ResourceManager.GetString("Face_Recognition_And_Keypad", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Face Recognition and Mobile Credential.
        /// </summary>
        public static string Face_Recognition_And_Mobile_Credential {
            get {
                return ResourceManager.GetString("Face_Recognition_And_Mobile_Credential", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Face Recognition and Mobile Credential Or AccessCard.
        /// </summary>
        public static string Face_Recognition_And_Mobile_Credential_Or_AccessCard {
            get {
                return ResourceManager.GetString("Face_Recognition_And_Mobile_Credential_Or_AccessCard", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Face Recognition and Mobile Credential Or Just AccessCard.
        /// </summary>
        public static string Face_Recognition_And_Mobile_Credential_Or_Just_AccessCard {
            get {
                return ResourceManager.GetString("Face_Recognition_And_Mobile_Credential_Or_Just_AccessCard", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Face Recognition Or AccessCard.
        /// </summary>
        public static string Face_Recognition_Or_AccessCard {
            get {
                return ResourceManager.GetString("Face_Recognition_Or_AccessCard", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Face Recognition Or AccessCard Or Keypad.
        /// </summary>
        public static string Face_Recognition_Or_AccessCard_Or_Keypad {
            get {
                return ResourceManager.GetString("Face_Recognition_Or_AccessCard_Or_Keypad", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Facility Code.
        /// </summary>
        public static string Facility_Code {
            get {
                return ResourceManager.GetString("Facility_Code", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Facility Code Formatting.
        /// </summary>
        public static string Facility_Code_Formatting {
            get {
                return ResourceManager.GetString("Facility_Code_Formatting", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Facility Code Only.
        /// </summary>
        public static string Facility_Code_Only {
            get {
                return ResourceManager.GetString("Facility_Code_Only", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Fail Safe.
        /// </summary>
        public static string Fail_Safe {
            get {
                return ResourceManager.GetString("Fail_Safe", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Fail Secure.
        /// </summary>
        public static string Fail_Secure {
            get {
                return ResourceManager.GetString("Fail_Secure", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Failed.
        /// </summary>
        public static string Failed {
            get {
                return ResourceManager.GetString("Failed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Failed login count exceeded.
        /// </summary>
        public static string Failed_login_count_exceeded {
            get {
                return ResourceManager.GetString("Failed_login_count_exceeded", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Failed to Read.
        /// </summary>
        public static string Failed_To_Read {
            get {
                return ResourceManager.GetString("Failed_To_Read", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Failed to Send Invite.
        /// </summary>
        public static string Failed_To_Send_Invite {
            get {
                return ResourceManager.GetString("Failed_To_Send_Invite", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Failed to Send Invitation Code.
        /// </summary>
        public static string Failed_To_Send_Invite_Long {
            get {
                return ResourceManager.GetString("Failed_To_Send_Invite_Long", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Failled to Read the Command Name.
        /// </summary>
        public static string Failled_To_Read_Command {
            get {
                return ResourceManager.GetString("Failled_To_Read_Command", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Far.
        /// </summary>
        public static string Far {
            get {
                return ResourceManager.GetString("Far", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Farthest.
        /// </summary>
        public static string Farthest {
            get {
                return ResourceManager.GetString("Farthest", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Favorites.
        /// </summary>
        public static string Favorites {
            get {
                return ResourceManager.GetString("Favorites", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Favourites.
        /// </summary>
        public static string Favourites {
            get {
                return ResourceManager.GetString("Favourites", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Feature.
        /// </summary>
        public static string Feature {
            get {
                return ResourceManager.GetString("Feature", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Feature Error.
        /// </summary>
        public static string Feature_Error {
            get {
                return ResourceManager.GetString("Feature_Error", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Feature Packages.
        /// </summary>
        public static string Feature_Packages {
            get {
                return ResourceManager.GetString("Feature_Packages", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to February.
        /// </summary>
        public static string February {
            get {
                return ResourceManager.GetString("February", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Lanmerel Login.
        /// </summary>
        public static string Lanmerel_Login {
            get {
                return ResourceManager.GetString("Lanmerel_Login", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Lanmerel One.
        /// </summary>
        public static string Lanmerel_One {
            get {
                return ResourceManager.GetString("Lanmerel_One", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Lanmerel One Access Revoked.
        /// </summary>
        public static string Lanmerel_One_Access_Revoked {
            get {
                return ResourceManager.GetString("Lanmerel_One_Access_Revoked", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Lanmerel One access successfully revoked for.
        /// </summary>
        public static string Lanmerel_One_access_successfully_revoked_for_ {
            get {
                return ResourceManager.GetString("Lanmerel_One_access_successfully_revoked_for_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Lanmerel One Management.
        /// </summary>
        public static string Lanmerel_One_Management {
            get {
                return ResourceManager.GetString("Lanmerel_One_Management", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Lanmerel One Message Template.
        /// </summary>
        public static string Lanmerel_One_Message_Template {
            get {
                return ResourceManager.GetString("Lanmerel_One_Message_Template", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Lanmerel One QR Code Login.
        /// </summary>
        public static string Lanmerel_One_QR_Code_Login {
            get {
                return ResourceManager.GetString("Lanmerel_One_QR_Code_Login", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Files.
        /// </summary>
        public static string Files {
            get {
                return ResourceManager.GetString("Files", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Filter.
        /// </summary>
        public static string Filter {
            get {
                return ResourceManager.GetString("Filter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Filter Access Level.
        /// </summary>
        public static string Filter_Access_Level {
            get {
                return ResourceManager.GetString("Filter_Access_Level", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Filter Badge Type.
        /// </summary>
        public static string Filter_Badge_Type {
            get {
                return ResourceManager.GetString("Filter_Badge_Type", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Filter Badge Types.
        /// </summary>
        public static string Filter_Badge_Types {
            get {
                return ResourceManager.GetString("Filter_Badge_Types", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Filter Event Type.
        /// </summary>
        public static string Filter_Event_Type {
            get {
                return ResourceManager.GetString("Filter_Event_Type", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Filter Flags.
        /// </summary>
        public static string Filter_Flags {
            get {
                return ResourceManager.GetString("Filter_Flags", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Filter People By.
        /// </summary>
        public static string Filter_People_By {
            get {
                return ResourceManager.GetString("Filter_People_By", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Filter Person.
        /// </summary>
        public static string Filter_Person {
            get {
                return ResourceManager.GetString("Filter_Person", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Filter Query.
        /// </summary>
        public static string Filter_Query {
            get {
                return ResourceManager.GetString("Filter_Query", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Filter Query Editor.
        /// </summary>
        public static string Filter_Query_Editor {
            get {
                return ResourceManager.GetString("Filter_Query_Editor", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Filter Query Editor does not support custom expressions.
        /// </summary>
        public static string Filter_Query_Editor_Does_Not_Support_Custom_Expressions {
            get {
                return ResourceManager.GetString("Filter_Query_Editor_Does_Not_Support_Custom_Expressions", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Filter Reader.
        /// </summary>
        public static string Filter_Reader {
            get {
                return ResourceManager.GetString("Filter_Reader", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Filters.
        /// </summary>
        public static string Filters {
            get {
                return ResourceManager.GetString("Filters", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Firmware Transfer.
        /// </summary>
        public static string Firmware_Transfer {
            get {
                return ResourceManager.GetString("Firmware_Transfer", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Firmware Update Status.
        /// </summary>
        public static string Firmware_Update_Status {
            get {
                return ResourceManager.GetString("Firmware_Update_Status", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Firmware Version.
        /// </summary>
        public static string Firmware_Version {
            get {
                return ResourceManager.GetString("Firmware_Version", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to First Color.
        /// </summary>
        public static string First_Color {
            get {
                return ResourceManager.GetString("First_Color", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to First Color Duration.
        /// </summary>
        public static string First_Color_Duration {
            get {
                return ResourceManager.GetString("First_Color_Duration", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to First Input Address.
        /// </summary>
        public static string First_Input_Address {
            get {
                return ResourceManager.GetString("First_Input_Address", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to First Licensed On.
        /// </summary>
        public static string First_Licensed_On {
            get {
                return ResourceManager.GetString("First_Licensed_On", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to First Name.
        /// </summary>
        public static string First_Name {
            get {
                return ResourceManager.GetString("First_Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to First Output Address.
        /// </summary>
        public static string First_Output_Address {
            get {
                return ResourceManager.GetString("First_Output_Address", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to First Person In.
        /// </summary>
        public static string First_Person_In {
            get {
                return ResourceManager.GetString("First_Person_In", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Fit to Window.
        /// </summary>
        public static string Fit_to_Window {
            get {
                return ResourceManager.GetString("Fit_to_Window", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Fixed Date.
        /// </summary>
        public static string Fixed_Date {
            get {
                return ResourceManager.GetString("Fixed_Date", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Fixed Pin Length.
        /// </summary>
        public static string Fixed_Pin_Length {
            get {
                return ResourceManager.GetString("Fixed_Pin_Length", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Floor.
        /// </summary>
        public static string Floor {
            get {
                return ResourceManager.GetString("Floor", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Floor is already locked.
        /// </summary>
        public static string Floor_Already_Locked {
            get {
                return ResourceManager.GetString("Floor_Already_Locked", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Floor is already unlocked.
        /// </summary>
        public static string Floor_Already_Unlocked {
            get {
                return ResourceManager.GetString("Floor_Already_Unlocked", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Floor Count.
        /// </summary>
        public static string Floor_Count {
            get {
                return ResourceManager.GetString("Floor_Count", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to One or more Access Levels use this floor. The floor cannot be deleted.
        /// </summary>
        public static string Floor_Exists_In_AccessLevel_Error {
            get {
                return ResourceManager.GetString("Floor_Exists_In_AccessLevel_Error", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Floor Name.
        /// </summary>
        public static string Floor_Name {
            get {
                return ResourceManager.GetString("Floor_Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Reader does not contain Floor.
        /// </summary>
        public static string Floor_Not_On_Reader {
            get {
                return ResourceManager.GetString("Floor_Not_On_Reader", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Floor Number.
        /// </summary>
        public static string Floor_Number {
            get {
                return ResourceManager.GetString("Floor_Number", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Floor Offset.
        /// </summary>
        public static string Floor_Offset {
            get {
                return ResourceManager.GetString("Floor_Offset", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Floor Side.
        /// </summary>
        public static string Floor_Side {
            get {
                return ResourceManager.GetString("Floor_Side", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Floor Type.
        /// </summary>
        public static string Floor_Type {
            get {
                return ResourceManager.GetString("Floor_Type", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Floorplan.
        /// </summary>
        public static string Floorplan {
            get {
                return ResourceManager.GetString("Floorplan", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Floorplan Item.
        /// </summary>
        public static string Floorplan_Item {
            get {
                return ResourceManager.GetString("Floorplan_Item", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Floorplan Links.
        /// </summary>
        public static string Floorplan_Links {
            get {
                return ResourceManager.GetString("Floorplan_Links", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Floorplan Settings.
        /// </summary>
        public static string Floorplan_Settings {
            get {
                return ResourceManager.GetString("Floorplan_Settings", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Floors.
        /// </summary>
        public static string Floors {
            get {
                return ResourceManager.GetString("Floors", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Folder.
        /// </summary>
        public static string Folder {
            get {
                return ResourceManager.GetString("Folder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Folder Explorer.
        /// </summary>
        public static string Folder_Explorer {
            get {
                return ResourceManager.GetString("Folder_Explorer", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Font Family.
        /// </summary>
        public static string Font_Family {
            get {
                return ResourceManager.GetString("Font_Family", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Font Size.
        /// </summary>
        public static string Font_Size {
            get {
                return ResourceManager.GetString("Font_Size", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Font Style.
        /// </summary>
        public static string Font_Style {
            get {
                return ResourceManager.GetString("Font_Style", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Font Weight.
        /// </summary>
        public static string Font_Weight {
            get {
                return ResourceManager.GetString("Font_Weight", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to For.
        /// </summary>
        public static string For {
            get {
                return ResourceManager.GetString("For", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to For Best Results.
        /// </summary>
        public static string For_Best_Results {
            get {
                return ResourceManager.GetString("For_Best_Results", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Force Away Arm.
        /// </summary>
        public static string Force_Away_Arm {
            get {
                return ResourceManager.GetString("Force_Away_Arm", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Force Master Delay Arm.
        /// </summary>
        public static string Force_Master_Delay_Arm {
            get {
                return ResourceManager.GetString("Force_Master_Delay_Arm", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Force Master Instant Arm.
        /// </summary>
        public static string Force_Master_Instant_Arm {
            get {
                return ResourceManager.GetString("Force_Master_Instant_Arm", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Force Perimeter Delay Arm.
        /// </summary>
        public static string Force_Perimeter_Delay_Arm {
            get {
                return ResourceManager.GetString("Force_Perimeter_Delay_Arm", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Force Perimeter Instant Arm.
        /// </summary>
        public static string Force_Perimeter_Instant_Arm {
            get {
                return ResourceManager.GetString("Force_Perimeter_Instant_Arm", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Force Stay 1 Arm.
        /// </summary>
        public static string Force_Stay_1_Arm {
            get {
                return ResourceManager.GetString("Force_Stay_1_Arm", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Force Stay 2 Arm.
        /// </summary>
        public static string Force_Stay_2_Arm {
            get {
                return ResourceManager.GetString("Force_Stay_2_Arm", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Foreign.
        /// </summary>
        public static string Foreign {
            get {
                return ResourceManager.GetString("Foreign", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Foreign Device BBMD IP Address.
        /// </summary>
        public static string Foreign_Device_BBMD_IP_Address {
            get {
                return ResourceManager.GetString("Foreign_Device_BBMD_IP_Address", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Forward.
        /// </summary>
        public static string Forward {
            get {
                return ResourceManager.GetString("Forward", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to French.
        /// </summary>
        public static string French {
            get {
                return ResourceManager.GetString("French", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Frequency.
        /// </summary>
        public static string Frequency {
            get {
                return ResourceManager.GetString("Frequency", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to How frequently this schedule will repeat.
        /// </summary>
        public static string Frequency_Tool_Tip {
            get {
                return ResourceManager.GetString("Frequency_Tool_Tip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Friday.
        /// </summary>
        public static string Friday {
            get {
                return ResourceManager.GetString("Friday", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Friday Observance.
        /// </summary>
        public static string Friday_Observance {
            get {
                return ResourceManager.GetString("Friday_Observance", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Friday Total.
        /// </summary>
        public static string FridayTotal {
            get {
                return ResourceManager.GetString("FridayTotal", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to From Area.
        /// </summary>
        public static string From_Area {
            get {
                return ResourceManager.GetString("From_Area", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to From Area cannot be the same value as To Area.
        /// </summary>
        public static string From_Area_cannot_be_the_same_value_as_To_Area {
            get {
                return ResourceManager.GetString("From_Area_cannot_be_the_same_value_as_To_Area", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to From Date.
        /// </summary>
        public static string From_Date {
            get {
                return ResourceManager.GetString("From_Date", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to From Email.
        /// </summary>
        public static string From_Email {
            get {
                return ResourceManager.GetString("From_Email", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to From Name.
        /// </summary>
        public static string From_Name {
            get {
                return ResourceManager.GetString("From_Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Front.
        /// </summary>
        public static string Front {
            get {
                return ResourceManager.GetString("Front", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Front Border Brush.
        /// </summary>
        public static string Front_Border_Brush {
            get {
                return ResourceManager.GetString("Front_Border_Brush", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Front Border Thickness.
        /// </summary>
        public static string Front_Border_Thickness {
            get {
                return ResourceManager.GetString("Front_Border_Thickness", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Front Side.
        /// </summary>
        public static string FrontSide {
            get {
                return ResourceManager.GetString("FrontSide", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Gateway.
        /// </summary>
        public static string Gateway {
            get {
                return ResourceManager.GetString("Gateway", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Gateways.
        /// </summary>
        public static string Gateways {
            get {
                return ResourceManager.GetString("Gateways", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to General.
        /// </summary>
        public static string General {
            get {
                return ResourceManager.GetString("General", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to General Configuration.
        /// </summary>
        public static string General_Configuration {
            get {
                return ResourceManager.GetString("General_Configuration", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to General Info.
        /// </summary>
        public static string General_Info {
            get {
                return ResourceManager.GetString("General_Info", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to General Information.
        /// </summary>
        public static string General_Information {
            get {
                return ResourceManager.GetString("General_Information", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Generate.
        /// </summary>
        public static string Generate {
            get {
                return ResourceManager.GetString("Generate", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Generate from now until the end of year.
        /// </summary>
        public static string Generate_from_now_until_the_end_of_year {
            get {
                return ResourceManager.GetString("Generate_from_now_until_the_end_of_year", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Generate PIN.
        /// </summary>
        public static string Generate_PIN {
            get {
                return ResourceManager.GetString("Generate_PIN", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Generate Report.
        /// </summary>
        public static string Generate_Report {
            get {
                return ResourceManager.GetString("Generate_Report", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Generate Reports.
        /// </summary>
        public static string Generate_Reports {
            get {
                return ResourceManager.GetString("Generate_Reports", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Generates a list of access levels displaying which cardholders have access.
        /// </summary>
        public static string Generates_a_list_of_access_levels_displaying_which_cardholders_have_access {
            get {
                return ResourceManager.GetString("Generates_a_list_of_access_levels_displaying_which_cardholders_have_access", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Generates a list of all cards that will expire before the specified date time.
        /// </summary>
        public static string Generates_a_list_of_all_cards_that_will_expire_before_the_specified_date_time {
            get {
                return ResourceManager.GetString("Generates_a_list_of_all_cards_that_will_expire_before_the_specified_date_time", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Generates a list of badge types associated to card holders.
        /// </summary>
        public static string Generates_a_list_of_badge_types_associated_to_card_holders {
            get {
                return ResourceManager.GetString("Generates_a_list_of_badge_types_associated_to_card_holders", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Generates a list of cardholders who have been granted access for a given day.
        /// </summary>
        public static string Generates_a_list_of_cardholders_who_have_been_granted_access_for_a_given_day {
            get {
                return ResourceManager.GetString("Generates_a_list_of_cardholders_who_have_been_granted_access_for_a_given_day", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Generates a list of cardholders who have not been granted access before a specified time.
        /// </summary>
        public static string Generates_a_list_of_cardholders_who_have_not_been_granted_access_before_a_specified_time {
            get {
                return ResourceManager.GetString("Generates_a_list_of_cardholders_who_have_not_been_granted_access_before_a_specified_time", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Generates a report displaying cards that have not been used in past number of days.
        /// </summary>
        public static string Generates_a_report_displaying_cards_that_have_not_been_used_in_past_number_of_days {
            get {
                return ResourceManager.GetString("Generates_a_report_displaying_cards_that_have_not_been_used_in_past_number_of_days", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Generates a report for access events that have occurred for specified readers within a specified time frame.
        /// </summary>
        public static string Generates_a_report_for_access_events_that_have_occurred_for_specified_readers_within_a_specified_time_frame {
            get {
                return ResourceManager.GetString("Generates_a_report_for_access_events_that_have_occurred_for_specified_readers_within_a_specif" +
                        "ied_time_frame", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Generates a report listing all cardholders within the instance.
        /// </summary>
        public static string Generates_a_report_listing_all_cardholders_within_the_instance {
            get {
                return ResourceManager.GetString("Generates_a_report_listing_all_cardholders_within_the_instance", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Generates a report of all available access for a specified person.
        /// </summary>
        public static string Generates_a_report_of_all_available_access_for_a_specified_person {
            get {
                return ResourceManager.GetString("Generates_a_report_of_all_available_access_for_a_specified_person", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Generates a report of all available access for a specified reader.
        /// </summary>
        public static string Generates_a_report_of_all_available_access_for_a_specified_reader {
            get {
                return ResourceManager.GetString("Generates_a_report_of_all_available_access_for_a_specified_reader", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Generates a report of all people and their known locations.
        /// </summary>
        public static string Generates_a_report_of_all_people_and_their_known_locations {
            get {
                return ResourceManager.GetString("Generates_a_report_of_all_people_and_their_known_locations", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Generates a report of all Visitors for a date range.
        /// </summary>
        public static string Generates_a_report_of_all_Visitors_for_a_date_range {
            get {
                return ResourceManager.GetString("Generates_a_report_of_all_Visitors_for_a_date_range", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Generates a report of license and object count of instances within a VAR.
        /// </summary>
        public static string Generates_a_report_of_license_and_object_count_of_instances_within_a_VAR {
            get {
                return ResourceManager.GetString("Generates_a_report_of_license_and_object_count_of_instances_within_a_VAR", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Generates a report showing all cards that have been deactivated within a specified time frame.
        /// </summary>
        public static string Generates_a_report_showing_all_cards_that_have_been_deactivated_within_a_specified_time_frame {
            get {
                return ResourceManager.GetString("Generates_a_report_showing_all_cards_that_have_been_deactivated_within_a_specified_time_fram" +
                        "e", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Generates a report showing all input devices configured within the instance.
        /// </summary>
        public static string Generates_a_report_showing_all_input_devices_configured_within_the_instance {
            get {
                return ResourceManager.GetString("Generates_a_report_showing_all_input_devices_configured_within_the_instance", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Generates a report showing all output devices configured within the instance.
        /// </summary>
        public static string Generates_a_report_showing_all_output_devices_configured_within_the_instance {
            get {
                return ResourceManager.GetString("Generates_a_report_showing_all_output_devices_configured_within_the_instance", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Generates a report showing all people and their contact information in the instance.
        /// </summary>
        public static string Generates_a_report_showing_all_people_and_their_contact_information_in_the_instance {
            get {
                return ResourceManager.GetString("Generates_a_report_showing_all_people_and_their_contact_information_in_the_instance", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Generates a report showing all people who have a selected access level along with badge type and card assignments.
        /// </summary>
        public static string Generates_a_report_showing_all_people_who_have_a_selected_access_level_along_with_badge_type_and_card_assignments {
            get {
                return ResourceManager.GetString("Generates_a_report_showing_all_people_who_have_a_selected_access_level_along_with_badge_typ" +
                        "e_and_card_assignments", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Generates a report showing all reader devices configured within the instance.
        /// </summary>
        public static string Generates_a_report_showing_all_reader_devices_configured_within_the_instance {
            get {
                return ResourceManager.GetString("Generates_a_report_showing_all_reader_devices_configured_within_the_instance", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Generates a report showing all readers and schedules associated with a selected access level.
        /// </summary>
        public static string Generates_a_report_showing_all_readers_and_schedules_associated_with_a_selected_access_level {
            get {
                return ResourceManager.GetString("Generates_a_report_showing_all_readers_and_schedules_associated_with_a_selected_access_level" +
                        "", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Generates a report showing entrance and exit times for designated entry and exit readers for a specified week.
        /// </summary>
        public static string Generates_a_report_showing_entrance_and_exit_times_for_designated_entry_and_exit_readers_for_a_specified_week {
            get {
                return ResourceManager.GetString("Generates_a_report_showing_entrance_and_exit_times_for_designated_entry_and_exit_readers_fo" +
                        "r_a_specified_week", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Generates a report showing showing the in / out times for selected people with adjusted in and out times, lunch hours and daily totals.
        /// </summary>
        public static string Generates_a_report_showing_showing_the_in_out_times_for_selected_people_with_adjusted_in_and_out_times_lunch_hours_and_daily_totals {
            get {
                return ResourceManager.GetString("Generates_a_report_showing_showing_the_in_out_times_for_selected_people_with_adjusted_in_an" +
                        "d_out_times_lunch_hours_and_daily_totals", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Generates a report showing the event history for a specified time frame.
        /// </summary>
        public static string Generates_a_report_showing_the_event_history_for_a_specified_time_frame {
            get {
                return ResourceManager.GetString("Generates_a_report_showing_the_event_history_for_a_specified_time_frame", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Generates a report showing the In / Out time for all people who have a selected access level or badge type at a specific reader.
        /// </summary>
        public static string Generates_a_report_showing_the_In_Out_time_for_all_people_who_have_a_selected_access_level_or_badge_type_at_a_specific_reader {
            get {
                return ResourceManager.GetString("Generates_a_report_showing_the_In_Out_time_for_all_people_who_have_a_selected_access_leve" +
                        "l_or_badge_type_at_a_specific_reader", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Generates a report showing the time each cardholder is present for a range of weeks for a designated “entry” and “exit” reader.
        /// </summary>
        public static string Generates_a_report_showing_the_time_each_cardholder_is_present_for_a_range_of_weeks_for_a_designated_entry_and_exit_reader {
            get {
                return ResourceManager.GetString("Generates_a_report_showing_the_time_each_cardholder_is_present_for_a_range_of_weeks_for_a_de" +
                        "signated_entry_and_exit_reader", resourceCulture);
            }
        }
    }
}
