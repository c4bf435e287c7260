/*
 * Declares the data shapes for access-control hardware and related configuration. They cover
 * controllers, downstream devices, readers, inputs and outputs, elevator dispatch and reader
 * settings, status snapshots, event triggers and procedures, access levels and badge layouts.
 * Every type holds only auto-properties and initializers, so all behaviour lives in the code that
 * fills and reads them. Most types inherit shared fields from a base such as
 * DorveviaDownstreamInfo, DorveviaPeripheralInfo or BaseInfo, and many subclasses add nothing, so
 * their concrete type alone tells them apart. Two roots, PeripheralStatusItem and
 * DestinationReaderSettings, carry MongoDB discriminator attributes so a property typed as the
 * root can round-trip as the right subclass.
 */
using System;

namespace Lanmerel.Keep.WebApi.Model
{

    /// <summary>
    /// Each dispatch subclass declares its own HasFrontAndRearFloors instead of getting it from
    /// DestinationDispatchSettings. Code holding only the base type must cast to a concrete
    /// subclass before it can read that flag.
    /// </summary>
    public class KoneDestinationDispatchSettings : DestinationDispatchSettings
    {
        public bool HasFrontAndRearFloors { get; set; }
        public int MaxElevatorCabinAccessConfigurations { get; set; }
    }
    public class ThyssenKruppDestinationDispatchSettings : DestinationDispatchSettings
    {
        public bool IsPrimary { get; set; }
        public bool HasFrontAndRearFloors { get; set; }
    }
    public class MitsubishiDestinationDispatchSettings : DestinationDispatchSettings
    {
        public bool IsMitsubishiPrimaryController { get; set; }
        /// <summary>
        /// FloorOffset is a signed int, so negative offsets can be stored; this class puts no bound
        /// on its range.
        /// </summary>
        public int FloorOffset { get; set; }
        public bool HasFrontAndRearFloors { get; set; }
    }
    /// <summary>
    /// Like every controller subclass down to Pw6k1IcInfo except Mp4502Info, this adds no members.
    /// Everything it carries comes from DorveviaControllerInfo, and the concrete type is the only
    /// thing that distinguishes it.
    /// </summary>
    public class Mp02Info : DorveviaControllerInfo
    {
    }
    public class Mp1501Info : DorveviaControllerInfo
    {
    }
    public class Mp1502Info : DorveviaControllerInfo
    {
    }
    public class Mp2500Info : DorveviaControllerInfo
    {
    }
    /// <summary>
    /// Unlike the other controller subclasses here, this one carries its own settings: a BACnet
    /// enable flag with device instance and port, an FdAddress string, and an auxiliary module.
    /// InstalledPackages has no initializer, so it is null on a new instance until something
    /// assigns it.
    /// </summary>
    public class Mp4502Info : DorveviaControllerInfo
    {
        public bool EnableBacnet { get; set; }
        public int DeviceInstance { get; set; }
        public int BacnetPort { get; set; }
        public string FdAddress { get; set; }
        /// <summary>
        /// Nullable, so an unset lifetime (null) is distinct from an explicit 0.
        /// </summary>
        public int? FdLifeTime { get; set; }
        public AuxAuxiliaryAuthenticationModule AuxAuxiliaryAuthenticationModule { get; set; }
        public ControllerPackage[] InstalledPackages { get; set; }
    }
    public class MS_ICSInfo : DorveviaControllerInfo
    {
    }
    public class Pim400_1501Info : DorveviaControllerInfo
    {
    }
    public class Pro32IcInfo : DorveviaControllerInfo
    {
    }
    public class Pro42IcInfo : DorveviaControllerInfo
    {
    }
    public class Pw6k1IcInfo : DorveviaControllerInfo
    {
    }
    /// <summary>
    /// Ac_1Info and Ac_1PInfo each add only a MAC address string, and nothing here checks its
    /// format.
    /// </summary>
    public class Ac_1Info : DorveviaDownstreamInfo
    {
        public string MacAddress { get; set; }
    }
    public class Ac_1PInfo : DorveviaDownstreamInfo
    {
        public string MacAddress { get; set; }
    }
    public class Ad300_RsdInfo : DorveviaDownstreamInfo
    {
    }
    /// <summary>
    /// Carries the same four network members as Mr51EInfo and Rim2EInfo. Its AddressingMode
    /// property, however, is typed AddressingMode while those two use AddressingModes, so code
    /// shared across the three must handle two distinct types.
    /// </summary>
    public class AperioHub40Info : DorveviaDownstreamInfo
    {
        public string MacAddress { get; set; }
        [GeneratorOptional] public string IpAddress { get; set; }
        public string HostName { get; set; }
        public AddressingMode AddressingMode { get; set; }
    }
    public class AperioHubGen5Info : DorveviaDownstreamInfo
    {
    }
    public class AperioHubInfo : DorveviaDownstreamInfo
    {
    }
    public class Ep1501OnBoardInfo : DorveviaDownstreamInfo
    {
    }
    public class Ep1502OnBoardInfo : DorveviaDownstreamInfo
    {
    }
    public class Ep4502OnBoardInfo : DorveviaDownstreamInfo
    {
    }
    public class FnM510InInfo : DorveviaDownstreamInfo
    {
    }
    public class FnM516DoInfo : DorveviaDownstreamInfo
    {
    }
    public class FnM516DorInfo : DorveviaDownstreamInfo
    {
    }
    public class FnM52RpInfo : DorveviaDownstreamInfo
    {
    }
    public class FnM52SrpInfo : DorveviaDownstreamInfo
    {
    }
    public class FnM58RpInfo : DorveviaDownstreamInfo
    {
    }
    public class FnM5_2KInfo : DorveviaDownstreamInfo
    {
    }
    public class FnNl4Info : DorveviaDownstreamInfo
    {
        public string Username { get; set; }
        [GeneratorOptional] public string IpAddress { get; set; }
        public string Password { get; set; }
    }
    public class KoneInfo : DorveviaDownstreamInfo
    {
        [GeneratorOptional] public string IpAddress { get; set; }
        /// <summary>
        /// Port is a plain int with no range enforced here, so values outside 0–65535 can be
        /// stored.
        /// </summary>
        public int Port { get; set; }
    }
    public class Lp1501OnBoardInfo : DorveviaDownstreamInfo
    {
    }
    public class Lp3202OnBoardInfo : DorveviaDownstreamInfo
    {
    }
    public class Lp4502OnBoardInfo : DorveviaDownstreamInfo
    {
    }
    /// <summary>
    /// Base for every downstream class in this file; C# allows it to appear after some of its
    /// subclasses because declaration order in a namespace does not matter. Its four int fields
    /// start at 0 on a new instance. Version and Status are its two members marked GeneratorIgnore.
    /// </summary>
    public class DorveviaDownstreamInfo : DownstreamInfo
    {
        public int DriverNumber { get; set; }
        public int PanelAddress { get; set; }
        public int SioNumber { get; set; }
        public int TargetBaudRate { get; set; }
        [GeneratorIgnore] public string Version { get; set; }
        [GeneratorIgnore] public DownstreamStatusItem Status { get; set; }
    }
    public class Mp02OnBoardInfo : DorveviaDownstreamInfo
    {
    }
    public class Mp1501OnBoardInfo : DorveviaDownstreamInfo
    {
    }
    public class Mp1502OnBoardInfo : DorveviaDownstreamInfo
    {
    }
    public class Mp4502OnBoardInfo : DorveviaDownstreamInfo
    {
    }
    public class Mr16InInfo : DorveviaDownstreamInfo
    {
    }
    public class Mr16OutInfo : DorveviaDownstreamInfo
    {
    }
    public class Mr50Info : DorveviaDownstreamInfo
    {
    }
    public class Mr51EInfo : DorveviaDownstreamInfo
    {
        public string MacAddress { get; set; }
        [GeneratorOptional] public string IpAddress { get; set; }
        public string HostName { get; set; }
        public AddressingModes AddressingMode { get; set; }
    }
    public class Mr52Info : DorveviaDownstreamInfo
    {
    }
    public class MS_ACSInfo : DorveviaDownstreamInfo
    {
    }
    public class MS_I8SInfo : DorveviaDownstreamInfo
    {
    }
    public class MS_R8SInfo : DorveviaDownstreamInfo
    {
    }
    public class NdeGatewayInfo : DorveviaDownstreamInfo
    {
    }
    public class Pim400Info : DorveviaDownstreamInfo
    {
    }
    public class Pro32InInfo : DorveviaDownstreamInfo
    {
    }
    public class Pro32OutInfo : DorveviaDownstreamInfo
    {
    }
    public class Pro32R1Info : DorveviaDownstreamInfo
    {
    }
    public class Pro32R2Info : DorveviaDownstreamInfo
    {
    }
    public class Pro42IcOnBoardInfo : DorveviaDownstreamInfo
    {
    }
    public class Pro42R2Info : DorveviaDownstreamInfo
    {
    }
    public class Pw5K1R1Info : DorveviaDownstreamInfo
    {
    }
    public class Pw6K1InInfo : DorveviaDownstreamInfo
    {
    }
    public class Pw6K1OutInfo : DorveviaDownstreamInfo
    {
    }
    public class Pw6K1R2Info : DorveviaDownstreamInfo
    {
    }
    public class Rim2EInfo : DorveviaDownstreamInfo
    {
        public string MacAddress { get; set; }
        [GeneratorOptional] public string IpAddress { get; set; }
        public string HostName { get; set; }
        public AddressingModes AddressingMode { get; set; }
    }
    public class VrinxInfo : DorveviaDownstreamInfo
    {
    }
    /// <summary>
    /// Every flag is bool?, so each has three states. For a null IsOnline, both IsOnline == true
    /// and IsOnline == false evaluate to false, so callers must handle null as its own case.
    /// </summary>
    public class ControllerStatusItem
    {
        public bool? IsTampered { get; set; }
        public bool? IsFaulted { get; set; }
        public bool? IsBatteryLow { get; set; }
        public bool? IsOnline { get; set; }
        public bool? IsUpdating { get; set; }
    }
    /// <summary>
    /// Same three-state pattern as ControllerStatusItem, with a free-text CommunicationMessage
    /// beside the flags that nothing here ties to IsOnline.
    /// </summary>
    public class DownstreamStatusItem
    {
        public bool? IsOnline { get; set; }
        public string CommunicationMessage { get; set; }
        public bool? IsPowered { get; set; }
        public bool? IsTampered { get; set; }
    }

    /// <summary>
    /// RootClass = true makes the MongoDB driver store the discriminator for the whole class chain.
    /// BsonKnownTypes registers the three subclasses, so a member typed PeripheralStatusItem, such
    /// as DorveviaPeripheralInfo.Status, is read back as ReaderStatusItem, InputStatusItem or
    /// OutputStatusItem. A new subclass must join that list to be recognised through this
    /// attribute.
    /// </summary>
    [MongoDB.Bson.Serialization.Attributes.BsonDiscriminatorAttribute(RootClass = true)]
    [MongoDB.Bson.Serialization.Attributes.BsonKnownTypes(typeof(ReaderStatusItem), typeof(InputStatusItem), typeof(OutputStatusItem))]
    public class PeripheralStatusItem
    {
    }
    /// <summary>
    /// Tamper, door contact and Rex each pair a bool? flag with a message string. The two are
    /// independent properties, so a message can be set while its flag is null or false.
    /// </summary>
    public class ReaderStatusItem : PeripheralStatusItem
    {
        public string Mode { get; set; }
        public bool? IsTampered { get; set; }
        public string TamperMessage { get; set; }
        public bool? DoorForcedOpen { get; set; }
        public bool? MaskDoorForcedOpen { get; set; }
        public bool? DoorHeldOpen { get; set; }
        public bool? MaskDoorHeldOpen { get; set; }
        public bool? DoorContactFaulted { get; set; }
        public string DoorContactMessage { get; set; }
        public bool? RexFaulted { get; set; }
        public string RexMessage { get; set; }
    }
    public class InputStatusItem : PeripheralStatusItem
    {
        public bool? IsMasked { get; set; }
        public bool? IsActivated { get; set; }
        public bool? IsFaulted { get; set; }
        public string FaultMessage { get; set; }
    }
    /// <summary>
    /// IsFaulted here is a non-nullable bool, unlike IsActivated and unlike
    /// InputStatusItem.IsFaulted. An output therefore always reports a definite fault value, false
    /// by default.
    /// </summary>
    public class OutputStatusItem : PeripheralStatusItem
    {
        public bool? IsActivated { get; set; }
        public bool IsFaulted { get; set; }
        public string FaultMessage { get; set; }
    }
    /// <summary>
    /// Declares the same five members as Ad400ReaderInfo, and LeReaderInfo repeats them with one
    /// more. They are separate declarations, so changing one class leaves the others as they were.
    /// </summary>
    public class Ad300ReaderInfo : DorveviaReaderInfo
    {
        public SchlageLockFunctions LockFunction { get; set; }
        public SchlageKeypadTypes LockKeypadType { get; set; }
        public string SerialNumber { get; set; }
        [GeneratorIgnore] public string VersionNumber { get; set; }
        [GeneratorIgnore] public SchlageStatusItem LockStatus { get; set; }
    }
    public class Ad400ReaderInfo : DorveviaReaderInfo
    {
        public SchlageLockFunctions LockFunction { get; set; }
        public SchlageKeypadTypes LockKeypadType { get; set; }
        public string SerialNumber { get; set; }
        [GeneratorIgnore] public string VersionNumber { get; set; }
        [GeneratorIgnore] public SchlageStatusItem LockStatus { get; set; }
    }
    /// <summary>
    /// Unlike the other status items, every flag here is a plain bool defaulting to false. A lock
    /// status cannot express "not reported" per flag; only LockStatus itself being null can.
    /// </summary>
    public class SchlageStatusItem
    {
        public bool IsIPBActive { get; set; }
        public bool IsDeadboltActive { get; set; }
        public bool IsRequesttoEnterActive { get; set; }
        public bool IsMotorStallActive { get; set; }
        public bool IsLockClutchActive { get; set; }
        public bool IsLowBatteryActive { get; set; }
        public bool IsCriticalBatteryActive { get; set; }
        public bool IsBezelTamperActive { get; set; }
        public bool IsKeyswitchActive { get; set; }
        public bool IsRFLossActive { get; set; }
        public bool IsMagneticTamperActive { get; set; }
    }
    public class AperioReaderInfo : DorveviaReaderInfo
    {
        public AperioLockFunctions LockFunction { get; set; }
    }
    public class LeReaderInfo : DorveviaReaderInfo
    {
        public SchlageLeReaderTypes LeReaderType { get; set; }
        public SchlageLockFunctions LockFunction { get; set; }
        public string SerialNumber { get; set; }
        [GeneratorIgnore] public string VersionNumber { get; set; }
        [GeneratorIgnore] public SchlageStatusItem LockStatus { get; set; }
    }
    /// <summary>
    /// LatchMode, Debounce and Behaviour are ints that default to 0. EntryDelay, ExitDelay and
    /// HoldTime are int?, so leaving them unset (null) stays distinct from setting 0. IsDisabled
    /// defaults to false, so a new input is enabled unless set otherwise.
    /// </summary>
    public class DorveviaInputInfo : DorveviaPeripheralInfo
    {
        public int LatchMode { get; set; }
        public int? EntryDelay { get; set; }
        public int? ExitDelay { get; set; }
        public int Debounce { get; set; }
        public int Behaviour { get; set; }
        public int? HoldTime { get; set; }
        public bool IsDisabled { get; set; }
    }
    public class DorveviaOutputInfo : DorveviaPeripheralInfo
    {
        public DorveviaOutputModes Mode { get; set; }
        /// <summary>
        /// Plain int, so a new output starts with an ActivationTime of 0 until assigned.
        /// </summary>
        public int ActivationTime { get; set; }
    }
    /// <summary>
    /// Shared base for the reader, input and output info classes. It holds three int indices, all 0
    /// on a new instance, plus optional controller key, name and href strings. Status is typed as
    /// the PeripheralStatusItem root, so it can hold any of the three subclasses and relies on that
    /// root's discriminator attributes to round-trip through MongoDB.
    /// </summary>
    public class DorveviaPeripheralInfo : PeripheralInfo
    {
        public int ControllerIndex { get; set; }
        public int SioNumber { get; set; }
        public int SioIndex { get; set; }
        [GeneratorOptional] public string ControllerKey { get; set; }
        [GeneratorOptional] public string ControllerCommonName { get; set; }
        [GeneratorOptional] public string ControllerHref { get; set; }
        [GeneratorIgnore] public PeripheralStatusItem Status { get; set; }

        /// <summary>
        /// bool?, so null is a third state apart from true and false.
        /// </summary>
        public bool? BacnetReadOnly { get; set; }
    }
    /// <summary>
    /// Most timing and mode fields are non-null ints or bools defaulting to 0 or false.
    /// UseStrikeFollower, StrikeFollowerDelay, StrikeFollowerPulse, NumberOfFloors and
    /// LockFunctionMode are nullable, so only these can record absence. DestinationReaderSettings
    /// is typed as the settings root and is null unless assigned.
    /// </summary>
    public class DorveviaReaderInfo : DorveviaPeripheralInfo
    {
        public DorveviaReaderAccessMethods DorveviaReaderAccessMethod { get; set; }
        /// <summary>
        /// Uses the same DorveviaReaderAccessMethods type as the main access method, so both draw
        /// from one set of values.
        /// </summary>
        public DorveviaReaderAccessMethods OfflineAccessMethod { get; set; }
        public DorveviaReaderTypes DorveviaReaderType { get; set; }
        public DorveviaElevatorType ElevatorType { get; set; }
        public DorveviaAntiPassbackTypes DorveviaAntiPassbackType { get; set; }
        public int AntiPassbackTimeout { get; set; }
        public DorveviaKeypadTypes DorveviaKeypadType { get; set; }
        public int StrikeMode { get; set; }
        public bool EnableHostCheckBeforeGrant { get; set; }
        public bool HostCheckDefaultIsGrant { get; set; }
        public bool? UseStrikeFollower { get; set; }
        public int? StrikeFollowerDelay { get; set; }
        public int? StrikeFollowerPulse { get; set; }
        public bool AssumeDoorUsed { get; set; }
        public int? NumberOfFloors { get; set; }
        public int? LockFunctionMode { get; set; }
        public int DoorHeldTime { get; set; }
        public bool RexUnlockDoor { get; set; }
        public int NormalGrantAccessTime { get; set; }
        public int ExtendedGrantAccessTime { get; set; }
        public int DoorPreHeldTime { get; set; }
        public bool IsTurnstile { get; set; }
        public bool RecordRexEvents { get; set; }
        public bool TwoCardControl { get; set; }
        public bool AlternativeReader { get; set; }
        [GeneratorOptional] public DestinationReaderSettings DestinationReaderSettings { get; set; }
    }
    /// <summary>
    /// Empty root with the same discriminator setup as PeripheralStatusItem, listing its four
    /// subclasses. BsonIgnoreExtraElements marks this class so the driver skips stored fields it
    /// does not map instead of throwing during deserialization.
    /// </summary>
    [MongoDB.Bson.Serialization.Attributes.BsonDiscriminatorAttribute(RootClass = true)]
    [MongoDB.Bson.Serialization.Attributes.BsonKnownTypes(typeof(OtisDestinationReaderSettings), typeof(KoneDestinationReaderSettings), typeof(ThyssenKruppDestinationReaderSettings), typeof(MitsubishiDestinationReaderSettings))]
    [MongoDB.Bson.Serialization.Attributes.BsonIgnoreExtraElements]
    public class DestinationReaderSettings
    {
    }
    public class OtisDestinationReaderSettings : DestinationReaderSettings
    {
        public string DecIpAddress { get; set; }
        public OtisElevatorModes OtisElevatorMode { get; set; }
    }
    public class KoneDestinationReaderSettings : DestinationReaderSettings
    {
        public KoneOperationTypes OperationType { get; set; }
        public int OperationId { get; set; }
        public int OperationNumber { get; set; }
        public OperationCallTypes OperationCallType { get; set; }
        public int OperationTimeout { get; set; }
    }
    public class ThyssenKruppDestinationReaderSettings : DestinationReaderSettings
    {
        public int EsGroup_Id { get; set; }
        public int Landing_Id { get; set; }
        public int Object_Id { get; set; }
        public bool FrontSide { get; set; }
        public bool RearSide { get; set; }
        public bool EnablePinEntry { get; set; }
        public bool EnableSleepMode { get; set; }
    }
    /// <summary>
    /// The IDs and BoardingFloor are ushort (0–65535) and OpdcFloorOffset is short (−32768–32767),
    /// so only the offset can be negative. Assigning an int needs an explicit cast; unchecked,
    /// (ushort)70000 wraps to 4464.
    /// </summary>
    public class MitsubishiDestinationReaderSettings : DestinationReaderSettings
    {
        public ushort SecurityAccessControllerID { get; set; }
        public ushort OperationDisplayControllerID { get; set; }
        public short OpdcFloorOffset { get; set; }
        public MitsubishiOpdcLocation VerificationLocation { get; set; }
        public MitsubishiFloorDefaultType BoardingLocation { get; set; }
        public ushort BoardingFloor { get; set; }
        public ushort CardReaderID { get; set; }
    }
    public class NdeReaderInfo : DorveviaReaderInfo
    {
        public string SerialNumber { get; set; }
        [GeneratorIgnore] public string VersionNumber { get; set; }
        [GeneratorIgnore] public SchlageStatusItem LockStatus { get; set; }
    }
    /// <summary>
    /// OsdpAddress is a plain int with no range applied here. Of the identity strings, only
    /// VersionNumber is marked GeneratorIgnore, while SerialNumber and SecondaryAddress are not.
    /// </summary>
    public class OsdpReaderInfo : DorveviaReaderInfo
    {
        public bool UseDefaultParameters { get; set; }
        public OsdbBaudRates BaudRate { get; set; }
        public int OsdpAddress { get; set; }
        public bool UseSecureChannel { get; set; }
        public string SerialNumber { get; set; }
        [GeneratorIgnore] public string VersionNumber { get; set; }
        public string SecondaryAddress { get; set; }
        public AssuranceProfile AssuranceProfile { get; set; }
    }
    /// <summary>
    /// EventTransactions has no initializer, so it is null on a new instance, unlike the arrays in
    /// AccessLevelInfo. Code iterating it must check for null first.
    /// </summary>
    public class HgEventTriggerItem
    {
        [GeneratorIgnore] public string Key { get; set; }
        public string CommonName { get; set; }
        public int EventSource { get; set; }
        public int[] EventTransactions { get; set; }
        public int EventCode { get; set; }
        public int EventArg { get; set; }
        public string SourceType { get; set; }
    }
    /// <summary>
    /// Actions is a single string rather than a list, and HardwareRefresh is bool?, so null is
    /// distinct from false.
    /// </summary>
    public class HgProcedureInfo : BaseInfo
    {
        public int ControllerIndex { get; set; }
        public string Actions { get; set; }
        public bool? HardwareRefresh { get; set; }
    }
    public class HgSystemProcedureInfo : BaseInfo
    {
    }
    /// <summary>
    /// EventTrigger is null until assigned, and the three index fields default to 0.
    /// </summary>
    public class HgTriggerInfo : BaseInfo
    {
        public HgEventTriggerItem EventTrigger { get; set; }
        public int ManagerIndex { get; set; }
        public int MangerLevel { get; set; }
        public int ControllerIndex { get; set; }
    }
    /// <summary>
    /// OutputInfo, PeripheralInfo and ReaderInfo add nothing to their bases. DorveviaPeripheralInfo
    /// derives from PeripheralInfo directly, so a DorveviaReaderInfo is not a ReaderInfo and a
    /// DorveviaOutputInfo is not an OutputInfo. The Safr peripheral types below, by contrast, do
    /// derive from ReaderInfo and OutputInfo.
    /// </summary>
    public class OutputInfo : PeripheralInfo
    {
    }
    public class PeripheralInfo : BaseInfo
    {
    }
    public class ReaderInfo : PeripheralInfo
    {
    }
    public class SafrInputInfo : InputInfo
    {
    }
    public class SafrOutputInfo : OutputInfo
    {
    }
    public class SafrReaderInfo : ReaderInfo
    {
    }
    /// <summary>
    /// Initializers give a new instance working defaults: deny wait 2000 ms, second-factor wait and
    /// strike relay duration 5000 ms each, brightness 50, and set values for monitoring, access,
    /// spoofing and activation distance. Members without an initializer start at 0, false or the
    /// enum's zero value, so WaitTimeGrantMilliseconds and SoundVolume begin at 0.
    /// </summary>
    public class SafrControllerInfo : ControllerInfo
    {
        public bool StatisticsEnabled { get; set; }
        public SafrConfidenceLevel FaceMatchConfidenceRequired { get; set; }
        public SafrMonitoringMode MonitoringMode { get; set; } = SafrMonitoringMode.EnrolledMonitoring;
        public SafrAccessMode AccessMode { get; set; } = SafrAccessMode.FaceRecognition;
        public SafrSpoofingProtectionLevel SpoofingProtectionLevel { get; set; } = SafrSpoofingProtectionLevel.Standard;
        public int WaitTimeGrantMilliseconds { get; set; }
        public int WaitTimeDenyMilliseconds { get; set; } = 2000;
        public int WaitTimeSecondFactorMilliseconds { get; set; } = 5000;
        public int SoundVolume { get; set; }
        public int DisplayBrightness { get; set; } = 50;
        public SafrFaceActivationDistance FaceActivationDistance { get; set; } = SafrFaceActivationDistance.Normal;
        public SafrBacklightCompensationLevel BacklightCompensationLevel { get; set; }
        public SafrAutoOnOff CameraWhiteLight { get; set; }
        public SafrAutoOnOff CameraIRLight { get; set; }
        public SafrAutoOnOff DisplayMode { get; set; }
        /// <summary>
        /// Starts as an empty string rather than null, so string members can be called on a new
        /// instance without a null check.
        /// </summary>
        public string MobileCredentialDomainName { get; set; } = "";
        public bool WiegandControllerOutputEnabled { get; set; }
        public bool WiegandReaderInputEnabled { get; set; }
        public bool DoorStrikeRelayEnabled { get; set; }
        public int DoorStrikeRelayDurationMilliseconds { get; set; } = 5000;
        public SafrKeypadLayout KeypadLayout { get; set; }
    }
    public class SafrDoorInfo : DoorInfo
    {
    }
    /// <summary>
    /// Refers to a schedule and a reader by string id, with optional common-name strings beside
    /// each. Nothing here checks that a name matches its id.
    /// </summary>
    public class AccessLevelEntryItem : Item
    {
        public string ScheduleId { get; set; }
        [GeneratorOptional] public string ScheduleCommonName { get; set; }
        public string ReaderId { get; set; }
        [GeneratorOptional] public string ReaderCommonName { get; set; }
    }
    /// <summary>
    /// Same id-plus-optional-name pattern as AccessLevelEntryItem, pairing an elevator access level
    /// with a reader.
    /// </summary>
    public class AccessLevelElevatorEntryItem : Item
    {
        public string ElevatorAccessLevelId { get; set; }
        [GeneratorOptional] public string ElevatorAccessLevelCommonName { get; set; }
        public string ReaderId { get; set; }
        [GeneratorOptional] public string ReaderCommonName { get; set; }
    }
    /// <summary>
    /// Same pattern again, pairing a calendar with a door.
    /// </summary>
    public class AccessLevelSpcEntryItem : Item
    {
        public string SpcCalendarId { get; set; }
        [GeneratorOptional] public string SpcCalendarCommonName { get; set; }
        public string SpcDoorId { get; set; }
        [GeneratorOptional] public string SpcDoorCommonName { get; set; }
    }
    /// <summary>
    /// StartsOn and EndsOn are nullable, and nothing in this class relates the two, so either, both
    /// or neither may be set in any order.
    /// </summary>
    public class AccessLevelInfo : BaseInfo
    {
        public int Index { get; set; }
        public EscortTypes EscortType { get; set; }
        public DateTime? StartsOn { get; set; }
        public DateTime? EndsOn { get; set; }
        /// <summary>
        /// Each of the three entry arrays starts as a new empty array, so a fresh access level can
        /// be enumerated without a null check. A caller or deserializer can still set them to null.
        /// </summary>
        public AccessLevelEntryItem[] AccessLevelEntries { get; set; } = new AccessLevelEntryItem[0];
        public AccessLevelElevatorEntryItem[] ElevatorAccessLevelEntries { get; set; } = new AccessLevelElevatorEntryItem[0];
        public AccessLevelSpcEntryItem[] SpcAccessLevelEntries { get; set; } = new AccessLevelSpcEntryItem[0];
    }
    /// <summary>
    /// Position and size are ints while Opacity and BorderThickness are doubles, and BadgeSide
    /// chooses which face the field sits on. The four subclasses below add content by kind;
    /// BadgeTypeImageFieldInfo adds nothing.
    /// </summary>
    public class BadgeTypeFieldInfo : BaseInfo
    {
        public int X { get; set; }
        public int Y { get; set; }
        public int ZIndex { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public double Opacity { get; set; }
        public double BorderThickness { get; set; }
        [GeneratorOptional] public string BorderBrush { get; set; }
        public BadgeSides BadgeSide { get; set; }
        public int Rotation { get; set; }
        public HorizontalAlignmentTypes HorizontalAlignment { get; set; }
        public VerticalAlignmentTypes VerticalAlignment { get; set; }
    }
    /// <summary>
    /// UpperCase and AutoSize default to false. Color, FontStyle and FontWeight are optional
    /// strings whose format this class does not constrain.
    /// </summary>
    public class BadgeTypeTextFieldInfo : BadgeTypeFieldInfo
    {
        public string Text { get; set; }
        public int FontSize { get; set; }
        public string TextAlignment { get; set; }
        public string FontFamily { get; set; }
        [GeneratorOptional] public string Color { get; set; }
        public bool UpperCase { get; set; }
        public bool AutoSize { get; set; }
        [GeneratorOptional] public string FontStyle { get; set; }
        [GeneratorOptional] public string FontWeight { get; set; }
    }
    public class BadgeTypeImageFieldInfo : BadgeTypeFieldInfo
    {
    }
    public class BadgeTypeBarcodeFieldInfo : BadgeTypeFieldInfo
    {
        public string BarcodeSymbology { get; set; }
        public string Value { get; set; }
    }
    public class BadgeTypeIdPhotoFieldInfo : BadgeTypeFieldInfo
    {
        public string PhotoCategory { get; set; }
        public AspectRatioSettings AspectRatioSetting { get; set; }
    }
    /// <summary>
    /// Holds an absolute expiry date and a sliding expiry span, both nullable, so any combination
    /// may be set. Front and back faces each get their own orientation, border and background, and
    /// the badge Width and Height are doubles while field sizes are ints.
    /// </summary>
    public class BadgeTypeInfo : BaseInfo
    {
        public DateTime? AbsoluteExpiryDate { get; set; }
        public TimeSpan? SlidingExpirySpan { get; set; }
        [GeneratorOptional] public string BackgroundColor { get; set; }
        [GeneratorOptional] public string BackBackgroundColor { get; set; }
        public BadgeTypeOrientations FrontOrientation { get; set; }
        public BadgeTypeOrientations BackOrientation { get; set; }
        public double FrontBorderThickness { get; set; }
        [GeneratorOptional] public string FrontBorderBrush { get; set; }
        public double BackBorderThickness { get; set; }
        [GeneratorOptional] public string BackBorderBrush { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
   }
}
