namespace Lanmerel.Keep.Windows.Properties {
  using System;
    
    
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    public partial class Resources {
        
        /// <summary>
        ///   Looks up a localized string similar to PlLEASE do not add a report gallery in this library since it will cause an unnecessary dependency and limit references for any other assembly.
        ////// This is mostly meant purely for the data model, and no file writing/reading should be done within it.
        ///.
        /// </summary>
        public static string Items_List_Report {
            get {
                return ResourceManager.GetString("Items_List_Report", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to January.
        /// </summary>
        public static string January {
            get {
                return ResourceManager.GetString("January", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to July.
        /// </summary>
        public static string July {
            get {
                return ResourceManager.GetString("July", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to June.
        /// </summary>
        public static string June {
            get {
                return ResourceManager.GetString("June", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Keep Alert.
        /// </summary>
        public static string Keep_Alert {
            get {
                return ResourceManager.GetString("Keep_Alert", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Keep API.
        /// </summary>
        public static string Keep_API {
            get {
                return ResourceManager.GetString("Keep_API", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Keep End User License Agreement.
        /// </summary>
        public static string Keep_End_User_License_Agreement {
            get {
                return ResourceManager.GetString("Keep_End_User_License_Agreement", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Keep Login.
        /// </summary>
        public static string Keep_Login {
            get {
                return ResourceManager.GetString("Keep_Login", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Keep Object.
        /// </summary>
        public static string Keep_Object {
            get {
                return ResourceManager.GetString("Keep_Object", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Keep Objects.
        /// </summary>
        public static string Keep_Objects {
            get {
                return ResourceManager.GetString("Keep_Objects", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to On (always on).
        /// </summary>
        public static string Keypad_Backlight_Always_On {
            get {
                return ResourceManager.GetString("Keypad_Backlight_Always_On", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Off.
        /// </summary>
        public static string Keypad_Backlight_Disabled {
            get {
                return ResourceManager.GetString("Keypad_Backlight_Disabled", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to On (with timeout).
        /// </summary>
        public static string Keypad_Backlight_Timeout {
            get {
                return ResourceManager.GetString("Keypad_Backlight_Timeout", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Keypad Layout.
        /// </summary>
        public static string Keypad_Layout {
            get {
                return ResourceManager.GetString("Keypad_Layout", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Keypad Mode.
        /// </summary>
        public static string Keypad_Mode {
            get {
                return ResourceManager.GetString("Keypad_Mode", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Keypad Settings.
        /// </summary>
        public static string Keypad_Settings {
            get {
                return ResourceManager.GetString("Keypad_Settings", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Keypad Type.
        /// </summary>
        public static string Keypad_Type {
            get {
                return ResourceManager.GetString("Keypad_Type", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to KHz Formats.
        /// </summary>
        public static string kHz_Formats {
            get {
                return ResourceManager.GetString("kHz_Formats", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Kiosk Settings.
        /// </summary>
        public static string Kiosk_Settings {
            get {
                return ResourceManager.GetString("Kiosk_Settings", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Kone.
        /// </summary>
        public static string Kone {
            get {
                return ResourceManager.GetString("Kone", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Kone Cabin Access.
        /// </summary>
        public static string Kone_Cabin_Access {
            get {
                return ResourceManager.GetString("Kone_Cabin_Access", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Kone Cabin Access List.
        /// </summary>
        public static string Kone_Cabin_Access_List_Report {
            get {
                return ResourceManager.GetString("Kone_Cabin_Access_List_Report", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Kone Clear COP.
        /// </summary>
        public static string Kone_Clear_COP {
            get {
                return ResourceManager.GetString("Kone_Clear_COP", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Kone Clear DOP.
        /// </summary>
        public static string Kone_Clear_DOP {
            get {
                return ResourceManager.GetString("Kone_Clear_DOP", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Kone Controller.
        /// </summary>
        public static string Kone_Controller {
            get {
                return ResourceManager.GetString("Kone_Controller", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Kone Destination Dispatch.
        /// </summary>
        public static string Kone_Destination_Dispatch {
            get {
                return ResourceManager.GetString("Kone_Destination_Dispatch", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Kone Elevator Flag.
        /// </summary>
        public static string Kone_Elevator_Flag {
            get {
                return ResourceManager.GetString("Kone_Elevator_Flag", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Kone Global Mask Configuration.
        /// </summary>
        public static string Kone_Global_Mask_Configuration {
            get {
                return ResourceManager.GetString("Kone_Global_Mask_Configuration", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Kone Operation Types.
        /// </summary>
        public static string Kone_Operation_Types {
            get {
                return ResourceManager.GetString("Kone_Operation_Types", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Kone Settings.
        /// </summary>
        public static string Kone_Settings {
            get {
                return ResourceManager.GetString("Kone_Settings", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to COP/DF.
        /// </summary>
        public static string KoneCopDF {
            get {
                return ResourceManager.GetString("KoneCopDF", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to COP/DF/-
        /// .
        /// </summary>
        public static string KoneCopDFD {
            get {
                return ResourceManager.GetString("KoneCopDFD", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to COP/DR.
        /// </summary>
        public static string KoneCopDR {
            get {
                return ResourceManager.GetString("KoneCopDR", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to COP/DR/-.
        /// </summary>
        public static string KoneCopDRD {
            get {
                return ResourceManager.GetString("KoneCopDRD", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to DOP/DF.
        /// </summary>
        public static string KoneDopDF {
            get {
                return ResourceManager.GetString("KoneDopDF", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to DOP/DF/-.
        /// </summary>
        public static string KoneDopDFD {
            get {
                return ResourceManager.GetString("KoneDopDFD", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to DOP/DR.
        /// </summary>
        public static string KoneDopDR {
            get {
                return ResourceManager.GetString("KoneDopDR", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to DOP/DR/-.
        /// </summary>
        public static string KoneDopDRD {
            get {
                return ResourceManager.GetString("KoneDopDRD", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to DOP/SF.
        /// </summary>
        public static string KoneDopSF {
            get {
                return ResourceManager.GetString("KoneDopSF", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to DOP/SF/-.
        /// </summary>
        public static string KoneDopSFD {
            get {
                return ResourceManager.GetString("KoneDopSFD", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to DOP/SR.
        /// </summary>
        public static string KoneDopSR {
            get {
                return ResourceManager.GetString("KoneDopSR", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to DOP/SR/-.
        /// </summary>
        public static string KoneDopSRD {
            get {
                return ResourceManager.GetString("KoneDopSRD", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to At least one of the flags should be enabled..
        /// </summary>
        public static string KoneFlagsNull {
            get {
                return ResourceManager.GetString("KoneFlagsNull", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Label.
        /// </summary>
        public static string Label {
            get {
                return ResourceManager.GetString("Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Landing Id.
        /// </summary>
        public static string Landing_Id {
            get {
                return ResourceManager.GetString("Landing_Id", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Landscape.
        /// </summary>
        public static string Landscape {
            get {
                return ResourceManager.GetString("Landscape", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Language.
        /// </summary>
        public static string Language {
            get {
                return ResourceManager.GetString("Language", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Large Encoded Card Number.
        /// </summary>
        public static string Large_Encoded_Card_Number {
            get {
                return ResourceManager.GetString("Large_Encoded_Card_Number", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Last Event.
        /// </summary>
        public static string Last_Event {
            get {
                return ResourceManager.GetString("Last_Event", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Last Login.
        /// </summary>
        public static string Last_Login {
            get {
                return ResourceManager.GetString("Last_Login", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Last Month.
        /// </summary>
        public static string Last_Month {
            get {
                return ResourceManager.GetString("Last_Month", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Last Name.
        /// </summary>
        public static string Last_Name {
            get {
                return ResourceManager.GetString("Last_Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Last Password Change.
        /// </summary>
        public static string Last_Password_Change {
            get {
                return ResourceManager.GetString("Last_Password_Change", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Last Ping.
        /// </summary>
        public static string Last_Ping {
            get {
                return ResourceManager.GetString("Last_Ping", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Last Run On.
        /// </summary>
        public static string Last_Run_On {
            get {
                return ResourceManager.GetString("Last_Run_On", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Last Sync.
        /// </summary>
        public static string Last_Sync {
            get {
                return ResourceManager.GetString("Last_Sync", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Last Updated On.
        /// </summary>
        public static string Last_Updated_On {
            get {
                return ResourceManager.GetString("Last_Updated_On", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Last Used.
        /// </summary>
        public static string Last_Used {
            get {
                return ResourceManager.GetString("Last_Used", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Last Used (Days).
        /// </summary>
        public static string Last_Used_Days {
            get {
                return ResourceManager.GetString("Last_Used_Days", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Last Web Hook Failure.
        /// </summary>
        public static string Last_Web_Hook_Failure {
            get {
                return ResourceManager.GetString("Last_Web_Hook_Failure", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Last Week.
        /// </summary>
        public static string Last_Week {
            get {
                return ResourceManager.GetString("Last_Week", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Latch Mode.
        /// </summary>
        public static string Latch_Mode {
            get {
                return ResourceManager.GetString("Latch_Mode", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Latching mode.
        /// </summary>
        public static string Latching_mode {
            get {
                return ResourceManager.GetString("Latching_mode", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Launch New UI.
        /// </summary>
        public static string Launch_New_UI {
            get {
                return ResourceManager.GetString("Launch_New_UI", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Launch Video Player.
        /// </summary>
        public static string Launch_Video_Player {
            get {
                return ResourceManager.GetString("Launch_Video_Player", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Launch Web.
        /// </summary>
        public static string Launch_Web {
            get {
                return ResourceManager.GetString("Launch_Web", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to LDAP.
        /// </summary>
        public static string LDAP {
            get {
                return ResourceManager.GetString("LDAP", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to LDAP Agent.
        /// </summary>
        public static string LDAP_Agent {
            get {
                return ResourceManager.GetString("LDAP_Agent", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to LDAP Agents.
        /// </summary>
        public static string LDAP_Agents {
            get {
                return ResourceManager.GetString("LDAP_Agents", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to LDAP Agents List.
        /// </summary>
        public static string LDAP_Agents_List_Report {
            get {
                return ResourceManager.GetString("LDAP_Agents_List_Report", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to LDAP Commands.
        /// </summary>
        public static string LDAP_Commands {
            get {
                return ResourceManager.GetString("LDAP_Commands", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to LDAP Delete Record.
        /// </summary>
        public static string LDAP_Delete_Record {
            get {
                return ResourceManager.GetString("LDAP_Delete_Record", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to LDAP Integration.
        /// </summary>
        public static string LDAP_Integration {
            get {
                return ResourceManager.GetString("LDAP_Integration", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to LDAP Queries.
        /// </summary>
        public static string LDAP_Queries {
            get {
                return ResourceManager.GetString("LDAP_Queries", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to LDAP Query.
        /// </summary>
        public static string LDAP_Query {
            get {
                return ResourceManager.GetString("LDAP_Query", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to LDAP Queries List.
        /// </summary>
        public static string LDAP_Query_List_Report {
            get {
                return ResourceManager.GetString("LDAP_Query_List_Report", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to LDAP Re-Sync.
        /// </summary>
        public static string LDAP_Re_Sync {
            get {
                return ResourceManager.GetString("LDAP_Re_Sync", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to LE Reader Type.
        /// </summary>
        public static string LE_Reader_Type {
            get {
                return ResourceManager.GetString("LE_Reader_Type", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Learn And Monitor.
        /// </summary>
        public static string Learn_And_Monitor {
            get {
                return ResourceManager.GetString("Learn_And_Monitor", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Left.
        /// </summary>
        public static string Left {
            get {
                return ResourceManager.GetString("Left", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Length.
        /// </summary>
        public static string Length {
            get {
                return ResourceManager.GetString("Length", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Keep Desktop.
        /// </summary>
        public static string LeReader {
            get {
                return ResourceManager.GetString("LeReader", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to License.
        /// </summary>
        public static string License {
            get {
                return ResourceManager.GetString("License", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to License Agreement.
        /// </summary>
        public static string License_Agreement {
            get {
                return ResourceManager.GetString("License_Agreement", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Licence Disclaimer.
        /// </summary>
        public static string License_Disclaimer {
            get {
                return ResourceManager.GetString("License_Disclaimer", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to License Information.
        /// </summary>
        public static string License_Information {
            get {
                return ResourceManager.GetString("License_Information", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Cannot add new request, license limit is reached..
        /// </summary>
        public static string License_Limit_Reached {
            get {
                return ResourceManager.GetString("License_Limit_Reached", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to License Summary.
        /// </summary>
        public static string License_Summary {
            get {
                return ResourceManager.GetString("License_Summary", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to &quot;Licenses the instance for a 30 day trial. Some options will be limited to 50 total objects. It is strongly recommended that you set up your email settings under the &quot;Application Settings&quot; menu prior to selecting this option.&quot;
        ///.
        /// </summary>
        public static string Licenses_the_instance_for_a_30_day_trial {
            get {
                return ResourceManager.GetString("Licenses_the_instance_for_a_30_day_trial", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to &quot;Licenses the instance for a Standard solution with a limit of 64 card holders, 256 cameras and 256 doors.&quot;
        ///.
        /// </summary>
        public static string Licenses_the_instance_for_a_Standard_solution {
            get {
                return ResourceManager.GetString("Licenses_the_instance_for_a_Standard_solution", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to &quot;Licenses the instance for an Enterprise solution with no limits.&quot;
        ///.
        /// </summary>
        public static string Licenses_the_instance_for_an_Enterprise_solution {
            get {
                return ResourceManager.GetString("Licenses_the_instance_for_an_Enterprise_solution", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to &quot;Licenses the instance for a VARs and/or System Integrators use.&quot;
        ///.
        /// </summary>
        public static string Licenses_the_instance_for_VARs {
            get {
                return ResourceManager.GetString("Licenses_the_instance_for_VARs", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Light.
        /// </summary>
        public static string Light {
            get {
                return ResourceManager.GetString("Light", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Linking.
        /// </summary>
        public static string Linking {
            get {
                return ResourceManager.GetString("Linking", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Linking Actions Should Be Assigned In The Linking Section.
        /// </summary>
        public static string Linking_Actions_Should_Be_Assigned_In_The_Linking_Section {
            get {
                return ResourceManager.GetString("Linking_Actions_Should_Be_Assigned_In_The_Linking_Section", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to List.
        /// </summary>
        public static string List {
            get {
                return ResourceManager.GetString("List", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Listening for image capture..
        /// </summary>
        public static string Listening_For_Image_Capture {
            get {
                return ResourceManager.GetString("Listening_For_Image_Capture", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Live.
        /// </summary>
        public static string Live {
            get {
                return ResourceManager.GetString("Live", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Live Monitor will only show events for the selected sources. Click here to select live sources..
        /// </summary>
        public static string Live_Monitor_will_only_show_events_for_selected_sources {
            get {
                return ResourceManager.GetString("Live_Monitor_will_only_show_events_for_selected_sources", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Live Monitoring.
        /// </summary>
        public static string Live_Monitoring {
            get {
                return ResourceManager.GetString("Live_Monitoring", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Live Monitoring List.
        /// </summary>
        public static string Live_Monitoring_Report {
            get {
                return ResourceManager.GetString("Live_Monitoring_Report", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Load.
        /// </summary>
        public static string Load {
            get {
                return ResourceManager.GetString("Load", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Load Template.
        /// </summary>
        public static string Load_Template {
            get {
                return ResourceManager.GetString("Load_Template", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Loading....
        /// </summary>
        public static string Loading {
            get {
                return ResourceManager.GetString("Loading", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Local Areas.
        /// </summary>
        public static string Local_Areas {
            get {
                return ResourceManager.GetString("Local_Areas", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Local Country.
        /// </summary>
        public static string Local_Country {
            get {
                return ResourceManager.GetString("Local_Country", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Local IO.
        /// </summary>
        public static string Local_IO {
            get {
                return ResourceManager.GetString("Local_IO", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Local Time Only.
        /// </summary>
        public static string Local_Time_Only {
            get {
                return ResourceManager.GetString("Local_Time_Only", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Location.
        /// </summary>
        public static string Location {
            get {
                return ResourceManager.GetString("Location", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Lock.
        /// </summary>
        public static string Lock {
            get {
                return ResourceManager.GetString("Lock", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Lock Down.
        /// </summary>
        public static string Lock_Down {
            get {
                return ResourceManager.GetString("Lock_Down", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Locked Down...
        /// .
        /// </summary>
        public static string Lock_Down_Connected_Reader {
            get {
                return ResourceManager.GetString("Lock_Down_Connected_Reader", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Reset Doors.
        /// </summary>
        public static string Lock_Down_Reset_Doors_Button {
            get {
                return ResourceManager.GetString("Lock_Down_Reset_Doors_Button", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Apartment.
        /// </summary>
        public static string Lock_Function_Apartment {
            get {
                return ResourceManager.GetString("Lock_Function_Apartment", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Classroom.
        /// </summary>
        public static string Lock_Function_Classroom {
            get {
                return ResourceManager.GetString("Lock_Function_Classroom", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Mode.
        /// </summary>
        public static string Lock_Function_Mode {
            get {
                return ResourceManager.GetString("Lock_Function_Mode", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Office.
        /// </summary>
        public static string Lock_Function_Office {
            get {
                return ResourceManager.GetString("Lock_Function_Office", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Privacy.
        /// </summary>
        public static string Lock_Function_Privacy {
            get {
                return ResourceManager.GetString("Lock_Function_Privacy", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Aperio Privacy.
        /// </summary>
        public static string Lock_Function_Privacy_Aperio {
            get {
                return ResourceManager.GetString("Lock_Function_Privacy_Aperio", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Lock ID.
        /// </summary>
        public static string Lock_ID {
            get {
                return ResourceManager.GetString("Lock_ID", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Lock Mode.
        /// </summary>
        public static string Lock_Mode {
            get {
                return ResourceManager.GetString("Lock_Mode", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Lock On Close.
        /// </summary>
        public static string Lock_On_Close {
            get {
                return ResourceManager.GetString("Lock_On_Close", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Lock On Open.
        /// </summary>
        public static string Lock_On_Open {
            get {
                return ResourceManager.GetString("Lock_On_Open", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Apartment MB.
        /// </summary>
        public static string Lock_Operation_MB_Apartment {
            get {
                return ResourceManager.GetString("Lock_Operation_MB_Apartment", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Office MB.
        /// </summary>
        public static string Lock_Operation_MB_Office {
            get {
                return ResourceManager.GetString("Lock_Operation_MB_Office", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Privacy MB.
        /// </summary>
        public static string Lock_Operation_MB_Privacy {
            get {
                return ResourceManager.GetString("Lock_Operation_MB_Privacy", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Apartment MD.
        /// </summary>
        public static string Lock_Operation_MD_Apartment {
            get {
                return ResourceManager.GetString("Lock_Operation_MD_Apartment", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Privacy MD.
        /// </summary>
        public static string Lock_Operation_MD_Privacy {
            get {
                return ResourceManager.GetString("Lock_Operation_MD_Privacy", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Storeroom.
        /// </summary>
        public static string Lock_Operation_Storeroom {
            get {
                return ResourceManager.GetString("Lock_Operation_Storeroom", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Lockdown functionality is not supported in standalone mode. Please refer to the Power Option settings in the release notes for instructions..
        /// </summary>
        public static string Lockdown_Enabled_In_Standalone {
            get {
                return ResourceManager.GetString("Lockdown_Enabled_In_Standalone", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Lockdown Settings.
        /// </summary>
        public static string Lockdown_Settings {
            get {
                return ResourceManager.GetString("Lockdown_Settings", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Locked Down.
        /// </summary>
        public static string Locked_Down {
            get {
                return ResourceManager.GetString("Locked_Down", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Locked Out.
        /// </summary>
        public static string Locked_Out {
            get {
                return ResourceManager.GetString("Locked_Out", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Lock ID must be between 1 and 255.
        ///Cannot assign ID {1} to {0} as it&apos;s \ used by another Lock..
        /// </summary>
        public static string LockID_Error {
            get {
                return ResourceManager.GetString("LockID_Error", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Lockout Duration.
        /// </summary>
        public static string Lockout_Duration {
            get {
                return ResourceManager.GetString("Lockout_Duration", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Log Count Down.
        /// </summary>
        public static string Log_Count_Down {
            get {
                return ResourceManager.GetString("Log_Count_Down", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Log Count Up.
        /// </summary>
        public static string Log_Count_Up {
            get {
                return ResourceManager.GetString("Log_Count_Up", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Log Invalid Access Attempts.
        /// </summary>
        public static string Log_Invalid_Access_Attempts {
            get {
                return ResourceManager.GetString("Log_Invalid_Access_Attempts", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Logged.
        /// </summary>
        public static string Logged {
            get {
                return ResourceManager.GetString("Logged", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Login.
        /// </summary>
        public static string Login {
            get {
                return ResourceManager.GetString("Login", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Login Name.
        /// </summary>
        public static string Login_Name {
            get {
                return ResourceManager.GetString("Login_Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Login name is incorrect..
        /// </summary>
        public static string Login_name_is_incorrect {
            get {
                return ResourceManager.GetString("Login_name_is_incorrect", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Login name must not contain spaces..
        /// </summary>
        public static string Login_name_must_not_contain_spaces {
            get {
                return ResourceManager.GetString("Login_name_must_not_contain_spaces", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Login service Url.
        /// </summary>
        public static string Login_Service_Url {
            get {
                return ResourceManager.GetString("Login_Service_Url", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Login sucessful but unable to find camera. Please try a different login..
        /// </summary>
        public static string Login_sucessful_but_unable_to_find_camera_Please_try_a_different_login {
            get {
                return ResourceManager.GetString("Login_sucessful_but_unable_to_find_camera_Please_try_a_different_login", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Logout.
        /// </summary>
        public static string Logout {
            get {
                return ResourceManager.GetString("Logout", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Low.
        /// </summary>
        public static string Low {
            get {
                return ResourceManager.GetString("Low", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Low Priority.
        /// </summary>
        public static string Low_Priority {
            get {
                return ResourceManager.GetString("Low_Priority", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Low Priority Alarm.
        /// </summary>
        public static string Low_Priority_Alarm {
            get {
                return ResourceManager.GetString("Low_Priority_Alarm", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Low Resistance.
        /// </summary>
        public static string Low_Resistance {
            get {
                return ResourceManager.GetString("Low_Resistance", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Mac Address.
        /// </summary>
        public static string Mac_Address {
            get {
                return ResourceManager.GetString("Mac_Address", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Mac address is not available. Please enter one manually later using Site Settings &gt; Network Settings..
        /// </summary>
        public static string Mac_address_is_not_available {
            get {
                return ResourceManager.GetString("Mac_address_is_not_available", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Magnetic.
        /// </summary>
        public static string Magnetic {
            get {
                return ResourceManager.GetString("Magnetic", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Magnetic Format.
        /// </summary>
        public static string Magnetic_Format {
            get {
                return ResourceManager.GetString("Magnetic_Format", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Magnetic Stripe.
        /// </summary>
        public static string Magnetic_Stripe {
            get {
                return ResourceManager.GetString("Magnetic_Stripe", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Magnetic Tampered.
        /// </summary>
        public static string Magnetic_Tampered {
            get {
                return ResourceManager.GetString("Magnetic_Tampered", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Mailing Address.
        /// </summary>
        public static string Mailing_Address {
            get {
                return ResourceManager.GetString("Mailing_Address", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Mailing Addresses.
        /// </summary>
        public static string Mailing_Addresses {
            get {
                return ResourceManager.GetString("Mailing_Addresses", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Main Firmware.
        /// </summary>
        public static string Main_Firmware {
            get {
                return ResourceManager.GetString("Main_Firmware", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Manage.
        /// </summary>
        public static string Manage {
            get {
                return ResourceManager.GetString("Manage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Manage Grid Layouts.
        /// </summary>
        public static string Manage_Grid_Layouts {
            get {
                return ResourceManager.GetString("Manage_Grid_Layouts", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Manage License.
        /// </summary>
        public static string Manage_License {
            get {
                return ResourceManager.GetString("Manage_License", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Please enter activation code for generating license file..
        /// </summary>
        public static string Manage_License_for {
            get {
                return ResourceManager.GetString("Manage_License_for", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Manage Reports.
        /// </summary>
        public static string Manage_Reports {
            get {
                return ResourceManager.GetString("Manage_Reports", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Manage Visitor.
        /// </summary>
        public static string Manage_Visitor {
            get {
                return ResourceManager.GetString("Manage_Visitor", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Managed By.
        /// </summary>
        public static string Managed_By {
            get {
                return ResourceManager.GetString("Managed_By", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Manager.
        /// </summary>
        public static string Manager {
            get {
                return ResourceManager.GetString("Manager", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Manager Level.
        /// </summary>
        public static string Manager_Level {
            get {
                return ResourceManager.GetString("Manager_Level", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Manufacturer.
        /// </summary>
        public static string Manufacturer {
            get {
                return ResourceManager.GetString("Manufacturer", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Map Image.
        /// </summary>
        public static string Map_Image {
            get {
                return ResourceManager.GetString("Map_Image", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to March.
        /// </summary>
        public static string March {
            get {
                return ResourceManager.GetString("March", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Mask.
        /// </summary>
        public static string Mask {
            get {
                return ResourceManager.GetString("Mask", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Mask Door Forced Open.
        /// </summary>
        public static string Mask_Door_Forced_Open {
            get {
                return ResourceManager.GetString("Mask_Door_Forced_Open", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Mask Door Held Open.
        /// </summary>
        public static string Mask_Door_Held_Open {
            get {
                return ResourceManager.GetString("Mask_Door_Held_Open", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Mask Options.
        /// </summary>
        public static string Mask_Options {
            get {
                return ResourceManager.GetString("Mask_Options", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Master Delay Arm.
        /// </summary>
        public static string Master_Delay_Arm {
            get {
                return ResourceManager.GetString("Master_Delay_Arm", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Master Holiday.
        /// </summary>
        public static string Master_Holiday {
            get {
                return ResourceManager.GetString("Master_Holiday", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Master Holiday Template.
        /// </summary>
        public static string Master_Holiday_Template {
            get {
                return ResourceManager.GetString("Master_Holiday_Template", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Master Holidays.
        /// </summary>
        public static string Master_Holidays {
            get {
                return ResourceManager.GetString("Master_Holidays", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Master Instant Arm.
        /// </summary>
        public static string Master_Instant_Arm {
            get {
                return ResourceManager.GetString("Master_Instant_Arm", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Max.
        /// </summary>
        public static string Max {
            get {
                return ResourceManager.GetString("Max", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Max Batch Size.
        /// </summary>
        public static string Max_Batch_Size {
            get {
                return ResourceManager.GetString("Max_Batch_Size", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Max Cabin Config.
        /// </summary>
        public static string Max_Cabin_Config {
            get {
                return ResourceManager.GetString("Max_Cabin_Config", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Max Number Of Digits.
        /// </summary>
        public static string Max_Number_of_Digits {
            get {
                return ResourceManager.GetString("Max_Number_of_Digits", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Max Use Limit.
        /// </summary>
        public static string Max_Use_Limit {
            get {
                return ResourceManager.GetString("Max_Use_Limit", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Max use limit must be numeric..
        /// </summary>
        public static string Max_use_limit_must_be_numeric {
            get {
                return ResourceManager.GetString("Max_use_limit_must_be_numeric", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Maximum Access Levels.
        /// </summary>
        public static string Maximum_Access_Levels {
            get {
                return ResourceManager.GetString("Maximum_Access_Levels", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Maximum Access Levels for Card Holder.
        /// </summary>
        public static string Maximum_Access_Levels_for_Card_Holder {
            get {
                return ResourceManager.GetString("Maximum_Access_Levels_for_Card_Holder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Maximum Card Holder.
        /// </summary>
        public static string Maximum_Card_Holder {
            get {
                return ResourceManager.GetString("Maximum_Card_Holder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Maximum Card Holders.
        /// </summary>
        public static string Maximum_Card_Holders {
            get {
                return ResourceManager.GetString("Maximum_Card_Holders", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Maximum count for Isonas Reader license is 2147483647..
        /// </summary>
        public static string Maximum_count_for_IsonasReader_license_is_2147483647 {
            get {
                return ResourceManager.GetString("Maximum_count_for_IsonasReader_license_is_2147483647", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Maximum Elevator Access Levels.
        /// </summary>
        public static string Maximum_Elevator_Access_Levels {
            get {
                return ResourceManager.GetString("Maximum_Elevator_Access_Levels", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Maximum Elevator Floors.
        /// </summary>
        public static string Maximum_Elevator_Floors {
            get {
                return ResourceManager.GetString("Maximum_Elevator_Floors", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Maximum Failed Login Attempts.
        /// </summary>
        public static string Maximum_Failed_Login_Attempts {
            get {
                return ResourceManager.GetString("Maximum_Failed_Login_Attempts", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Maximum limit of 12 schedule durations reached..
        /// </summary>
        public static string Maximum_limit_of_12_schedule_durations_reached {
            get {
                return ResourceManager.GetString("Maximum_limit_of_12_schedule_durations_reached", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Maximum limit of 16 card formats reached..
        /// </summary>
        public static string Maximum_limit_of_16_card_formats_reached {
            get {
                return ResourceManager.GetString("Maximum_limit_of_16_card_formats_reached", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Maximum limit of 16 schedule durations reached..
        /// </summary>
        public static string Maximum_limit_of_16_schedule_durations_reached {
            get {
                return ResourceManager.GetString("Maximum_limit_of_16_schedule_durations_reached", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Maximum limit of 32 holiday durations reached..
        /// </summary>
        public static string Maximum_limit_of_32_holiday_durations_reached {
            get {
                return ResourceManager.GetString("Maximum_limit_of_32_holiday_durations_reached", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Maximum limit of 8 card formats reached..
        /// </summary>
        public static string Maximum_limit_of_8_card_formats_reached {
            get {
                return ResourceManager.GetString("Maximum_limit_of_8_card_formats_reached", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Maximum Occupancy.
        /// </summary>
        public static string Maximum_Occupancy {
            get {
                return ResourceManager.GetString("Maximum_Occupancy", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Maximum Password Age.
        /// </summary>
        public static string Maximum_Password_Age {
            get {
                return ResourceManager.GetString("Maximum_Password_Age", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Maximum Transactions.
        /// </summary>
        public static string Maximum_Transactions {
            get {
                return ResourceManager.GetString("Maximum_Transactions", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Maximum users have been reached for.
        /// </summary>
        public static string Maximum_users_have_been_reached_for {
            get {
                return ResourceManager.GetString("Maximum_users_have_been_reached_for", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Maximum users have been reached. Please increase user range..
        /// </summary>
        public static string Maximum_users_have_been_reached_Please_increase_user_range {
            get {
                return ResourceManager.GetString("Maximum_users_have_been_reached_Please_increase_user_range", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to May.
        /// </summary>
        public static string May {
            get {
                return ResourceManager.GetString("May", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Med Priority.
        /// </summary>
        public static string Med_Priority {
            get {
                return ResourceManager.GetString("Med_Priority", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Medium.
        /// </summary>
        public static string Medium {
            get {
                return ResourceManager.GetString("Medium", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Meeting.
        /// </summary>
        public static string Meeting {
            get {
                return ResourceManager.GetString("Meeting", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Dorvevia Commands.
        /// </summary>
        public static string Dorvevia_Commands {
            get {
                return ResourceManager.GetString("Dorvevia_Commands", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Dorvevia Controller.
        /// </summary>
        public static string Dorvevia_Controller {
            get {
                return ResourceManager.GetString("Dorvevia_Controller", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Dorvevia Downstream.
        /// </summary>
        public static string Dorvevia_Downstream {
            get {
                return ResourceManager.GetString("Dorvevia_Downstream", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Dorvevia Settings.
        /// </summary>
        public static string Dorvevia_Settings {
            get {
                return ResourceManager.GetString("Dorvevia_Settings", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Keep Desktop.
        /// </summary>
        public static string DorveviaReader {
            get {
                return ResourceManager.GetString("DorveviaReader", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Reader Modes Report.
        /// </summary>
        public static string DorveviaReader_Modes_Report {
            get {
                return ResourceManager.GetString("DorveviaReader_Modes_Report", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Report containing details of the modes of operation.
        /// </summary>
        public static string DorveviaReader_Modes_Report_Description {
            get {
                return ResourceManager.GetString("DorveviaReader_Modes_Report_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Message.
        /// </summary>
        public static string Message {
            get {
                return ResourceManager.GetString("Message", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Message Long.
        /// </summary>
        public static string Message_Long {
            get {
                return ResourceManager.GetString("Message_Long", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Message Short.
        /// </summary>
        public static string Message_Short {
            get {
                return ResourceManager.GetString("Message_Short", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Message Template.
        /// </summary>
        public static string Message_Template {
            get {
                return ResourceManager.GetString("Message_Template", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Message Template Long.
        /// </summary>
        public static string Message_Template_Long {
            get {
                return ResourceManager.GetString("Message_Template_Long", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Message Template Short.
        /// </summary>
        public static string Message_Template_Short {
            get {
                return ResourceManager.GetString("Message_Template_Short", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Message Templates.
        /// </summary>
        public static string Message_Templates {
            get {
                return ResourceManager.GetString("Message_Templates", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Message Templates.
        ///.
        /// </summary>
        public static string Message_Templates_List_Report {
            get {
                return ResourceManager.GetString("Message_Templates_List_Report", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Message Type.
        /// </summary>
        public static string Message_Type {
            get {
                return ResourceManager.GetString("Message_Type", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Mfg.
        /// </summary>
        public static string mfg {
            get {
                return ResourceManager.GetString("mfg", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to MHz Formats.
        /// </summary>
        public static string MHz_Formats {
            get {
                return ResourceManager.GetString("MHz_Formats", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Mid Priority Alarm.
        /// </summary>
        public static string Mid_Priority_Alarm {
            get {
                return ResourceManager.GetString("Mid_Priority_Alarm", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Migrate Holidays.
        /// </summary>
        public static string Migrate_Holidays {
            get {
                return ResourceManager.GetString("Migrate_Holidays", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Min/Max.
        /// </summary>
        public static string Min_Max {
            get {
                return ResourceManager.GetString("Min_Max", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Min Number Of Digits.
        /// </summary>
        public static string Min_Number_of_Digits {
            get {
                return ResourceManager.GetString("Min_Number_of_Digits", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Minimum initial count for Lanmerel One license is 25. This is the minimum allowed to activate..
        /// </summary>
        public static string Minimum_initial_count_for_Lanmerel_One_license_is_25 {
            get {
                return ResourceManager.GetString("Minimum_initial_count_for_Lanmerel_One_license_is_25", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Minimum Password Length.
        /// </summary>
        public static string Minimum_Password_Length {
            get {
                return ResourceManager.GetString("Minimum_Password_Length", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Minimum Server Version.
        /// </summary>
        public static string Minimum_Server_Version {
            get {
                return ResourceManager.GetString("Minimum_Server_Version", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Minutes.
        /// </summary>
        public static string Minutes {
            get {
                return ResourceManager.GetString("Minutes", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Missing.
        /// </summary>
        public static string Missing {
            get {
                return ResourceManager.GetString("Missing", resourceCulture);
            }
        }
    }
}
