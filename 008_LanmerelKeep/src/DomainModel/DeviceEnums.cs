/*
 * Enumerations for device settings such as addressing modes, area status, authentication methods,
 * bus and device kinds, lock types and failure modes. Two interfaces are also declared: one
 * returns an array of communication port definitions, and the other exposes installed controller
 * packages.
 */
namespace Lanmerel.Keep.DomainModel
{
  public enum AddressingModes
  {
    EpDHCP,
    PublicDHCP,
    StaticIP
  }

  /// <summary>
  /// Unknown is the zero member, so an unset area status reads as Unknown.
  /// </summary>
  public enum AreaStatusEnum
  {
    Unknown,
    AllOn,
    PartOnInstant,
    PartOnDelay,
    Disarmed,
    AllOnEntryDelay,
    PartOnEntryDelay,
    AllOnExitDelay,
    PartOnExitDelay,
    AllOnInstantArmed,
    Stay1On,
    Stay2On,
    AwayOn,
    AwayExitDelay,
    AwayEntryDelay
  }

  public enum AuthenticationMethods
  {
    None,
    Basic
  }

  public enum AuxAuxiliaryAuthenticationModule
  {
    None,
    PIVClassEmbeddedByHID
  }

  public enum BoschDeviceBus
  {
    SDI,
    OnBoard,
    SDI2,
    Virtual
  }

  public enum BoschDeviceType
  {
    Keypad,
    DoorModule,
    AutomationModule,
    NetworkModule,
    Enclosure,
    EthernetModule,
    PlugOnModule,
    OctoInputModule,
    OctoOutputModule,
    PremiseRfModule,
    RfRepeater,
    PowerSupply,
    IpCamera
  }

  public enum EngageLockTypes
  {
    SC,
    NDE,
    LE
  }

  public enum Failures
  {
    AsIs,
    Sec,
    Safe
  }

  public interface IDorveviaCommunicationPortDefinitions
  {
    CommunicationPortDefinition[] GetCommunicationPortDefinitions();
  }

  /// <summary>
  /// The array has both a getter and a setter, so implementers can replace the whole package list
  /// at once.
  /// </summary>
  public interface IInstalledPackages
  {
    ControllerPackage[] InstalledPackages { get; set; }
  }
}
