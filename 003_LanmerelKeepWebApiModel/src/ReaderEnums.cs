namespace Lanmerel.Keep.WebApi.Model
{
    public enum AddressingMode
    {
    }

    public enum AperioLockFunctions
    {
        None,
        PrivacyOrBedroom
    }

    public enum IsonasBeepType
    {
    }

    public enum IsonasDualAuthenticationMode
    {
    }

    public enum IsonasExternalWiegandSetting
    {
    }

    public enum IsonasHidType
    {
    }

    public enum IsonasKeypadMode
    {
    }

    public enum iStarDoorActionMethods
    {
    }

    public enum iStarReaderModes
    {
    }

    public enum iStarReaderTypes
    {
    }

    public enum MitsubishiCardHolderFlags
    {
    }

    public enum MitsubishiFloorDefaultType
    {
        Front, Rear
    }

    public enum MitsubishiOpdcLocation
    {
        Lobby
    }

    public enum SafrAccessMode
    {
        FaceRecognition
    }

    public enum SafrAutoOnOff
    {
    }

    public enum SafrBacklightCompensationLevel
    {
    }

    public enum SafrConfidenceLevel
    {
    }

    public enum SafrFaceActivationDistance
    {
        Normal
    }

    public enum SafrKeypadLayout
    {
    }

    public enum SafrMonitoringMode
    {
        EnrolledMonitoring,
        FaceMatch
    }

    public enum SafrSpoofingProtectionLevel
    {
        Standard
    }
}
