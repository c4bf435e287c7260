namespace Lanmerel.Keep.WebApi.Model
{
    /// <summary>
    /// None is 1, not 0, so it is a flag bit of its own; a value of 0 matches no named member and
    /// reads as no rule set.
    /// </summary>
    [System.Flags]
    public enum PasswordComplexity
    {
        /// <summary>
        /// Combine the Require flags with bitwise OR, for example RequireUpperCase | RequireNumber
        /// gives 10.
        /// </summary>
        None = 1,
        RequireUpperCase = 2,
        RequireLowerCase = 4,
        RequireNumber = 8,
        RequireSpecial = 16,
        // Names other parts of the product use for these values.
        Less = None,
        Upper = RequireUpperCase,
        UpperCase = RequireUpperCase,
        Lower = RequireLowerCase,
        Number = RequireNumber,
        Numbers = RequireNumber,
        Special = RequireSpecial,
        SpecialCharacters = RequireSpecial,
        UpperCaseAndLowerCase = RequireUpperCase | RequireLowerCase
    }

    public enum SecurityLevels
    {
        None,
        Low,
        Medium,
        High
    }

    public enum PivConfigs
    {
        Disabled,
        PC75bPIV,
        PC58bTWIC_CAC,
        PC14443PIV200b,
        PC64bBCD_TWIC,
        PC83bTWIC_CAC,
        PC66bTWIC_CAC,
        PC64bTWIC,
        PC91bTWIC_CAC,
        PC40bBCD,
        PC40bRevBCD,
        PC64bBCD,
        PC64bRevBCD,
        PC128bBCD,
        PC128bRevBCD,
        PC58bAMAG
    }

    public enum InputScannerStatusCodes
    {
        Inactive, Active,
        GroundFault, ShortedCircuit, OpenCircuit, ForeignVoltage, NonSettlingError
    }

    /// <summary>
    /// The numbers are fixed codes: values run from 1 to 4 and then jump to 7, so inserting or
    /// reordering members changes the codes.
    /// </summary>
    public enum OsdbBaudRates
    {
        // Unset (a reader saved without a baud rate); the client shows it as Default.
        None = 0,
        Baud9600 = 1,
        Baud19200,
        Baud38400,
        Baud115200,
        AutoNegotiate = 7,
        // Values the client (005) uses that the server's enum lacks.
        Default = 8,
        // Names other parts of the product use for these values.
        BaudRate9600 = Baud9600,
        BaudRate19200 = Baud19200,
        BaudRate38400 = Baud38400,
        BaudRate115200 = Baud115200,
        AutoBaudDetection = AutoNegotiate
    };

    /// <summary>
    /// Output format used for sending data from a keypad
    /// </summary>
    public enum KeypadOutputFormats
    {
        /// <summary>
        /// Disabled is pinned to 0, so a keypad with no value set sends no output, and Format1
        /// through Format12 take the values 1 through 12.
        /// </summary>
        Disabled = 0,
        Format1,
        Format2,
        Format3,
        Format4,
        Format5,
        Format6,
        Format7,
        Format8,
        Format9,
        Format10,
        Format11,
        Format12
    };

    public enum OperationCallTypes
    {
        Undefined = 0,
        NotSupported,
        Supported,
        FloorSide,
        Front,
        Back,
        // Values the client (005) uses that the server's enum lacks.
        StandartCall,
        PriorityCall,
        FullyReservedCall,
        Guest,
        ReservedCall
    };

    public enum OtisElevatorModes
    {
        Mode1,  // Normal destination queuing from OPs and RCGIF (any floor).
        Mode2,  // Destination Queuing only.
        Mode3,  // Normal operation with Reason For Travel (from 0 to 8).
        Mode4  // Shared RCGIF - push buttons and Force calls login.
    };

    public enum KoneOperationTypes
    {
        DestinationOperationPanel,
        CarOperationPanel,
        RemoteCallGivingInterface,
        RCGIFWithNoCallTypes,    // exactly same as RemoteCallGivingInterface except it has No call types associated with it
        // Values the client (005) uses that the server's enum lacks.
        Group,
        Dcs,
        Ocs
    };

    /// <summary>
    /// These codes are not bit flags: each Bypass value is its plain value plus 20, for example
    /// Priority 2 becomes PriorityBypass 22, so they must not be combined.
    /// </summary>
    public enum KoneCardHolderFlags
    {
        Handicap = 1,
        Priority = 2,
        Empty = 3,
        SpaceAlloc = 4,
        NormalCallBypass = 20,
        HandicapBypass = 21,
        PriorityBypass = 22,
        EmptyBypass = 23,
        SpaceAllocBypass = 24,
        // Names other parts of the product use for these values.
        None = 0
    };

    /// <summary>
    /// Each member uses one bit of a byte, so several holder flags combine by OR, for example
    /// Standard | VIP gives 0x05.
    /// </summary>
    [System.Flags]
    public enum OtisCardHolderFlags
    {
        Standard = 0x01,
        Disability = 0x02,
        VIP = 0x04,
        Vertigo = 0x08,
        SplitGroupOp = 0x10,
        Vertigo2 = 0x20,
        CartSvc = 0x40,
        CIMOverride = 0x80,
        // Names other parts of the product use for these values.
        AccessGranted = 0
    };

    /// <summary>
    /// Like the Otis flags, each member fills one bit of a single byte, up to 0x80.
    /// </summary>
    [System.Flags]
    public enum ThyssenKruppCardHolderFlags
    {
        ADA = 0x01,
        VIP = 0x02,
        ServiceOperation = 0x04,
        CodeBlueOperation = 0x08,
        Capture = 0x10,
        Express = 0x20,
        Service2Operation = 0x40,
        Service3Operation = 0x80,
        // Names other parts of the product use for these values.
        KeepHasControl = 0
    };

    /// <summary>
    /// The explicit values 0x00 and 0x01 fix Front and Rear in case the members are ever reordered.
    /// </summary>
    public enum KoneFloorDefaultType
    {
        Front = 0x00,
        Rear = 0x01,
        // Names other parts of the product use for these values.
        None = Front
    };

    public enum OtisFloorDefaultType
    {
        Front, Rear,
        // Names other parts of the product use for these values.
        None = Front
    };

    public enum DorveviaElevatorType
    {
        None,
        NoFloorSelect,            // this is to create the relay output as well as enter Card only access mode
        ElevatorFloorSelect,
        OTISDestinationDispatching,
        KoneDestinationDispatching,
        ThyssenKruppDispatching,
        // Values the client (005) uses that the server's enum lacks.
        Unspecified,
        Mitsubishi,
        Relay,
        DorveviaOutput,
        DryContact,
        HID_Relay,
        HikElevator,
        HtiPlus12Floor,
        Dorvevia8Floor,
        Bosch2,
        Schindler,
        Sonitrol,
        AlternativeControlPanel,
        SECO_Integration,
        Ultralight,
        VR20,
        VR40,
        WithFeedback,
        NoFeedback,
        // Names other parts of the product use for these values.
        BadgeReader = None
    };

    public enum DorveviaKeypadTypes
    {
        None,
        Hid4Bit,
        Hid8Bit,
        Mr20,
        Motorola8Bit,
        Mr20NoTamper,
        FourBit60Second,
        EightBit60Second,
        FourBit10Second,
        EightBit10Second
    };

    public enum DorveviaOutputModes
    {
        Normal,
        Inverted
    };

    public enum DorveviaReaderAccessMethods
    {
        Card,
        PinOnly,
        CardAndPin,
        CardOrPin,
        FacilityCodeOnly,
        Unlock,
        LockDown,
        CardAndPinNoGrantOnDuress,
        // Names other parts of the product use for these values.
        LockedSecure = LockDown,
        Unlocked = Unlock,
        OpenPermanently = Unlock,
        Online = 8,
        Protected = 9,
        Pass = 10,
        // Values the client (005) uses that the server's enum lacks.
        UnlockForDefaultWaitTime,
        Denial,
        InvalidList,
        AllowGrantAccessOfflineOnly,
        AllowAllOffline,
        DorveviaPinPadCardAndPin,
        WiegandPinPadCardAndPin,
        WiegandPinPadCardOrPin
    };

    public enum DorveviaAntiPassbackTypes
    {
        None,
        Soft,
        Hard,
        Timed,
        TimedAccessHistory,
        TimedAreaBased,
        TimedMinutes,
        TimedAccessHistoryMinutes,
        TimedAreaBasedMinutes
    };

    public enum SchlageLeReaderTypes
    {
        MS,         // Schlage LE_MS (RFID with LCD and Keypad)
        MB,         // Schlage LE_MB (BLE RFID with LCD and Keypad)
        MD, // Schlage LE_MD (RFID with LCD and Keypad)
        // Names other parts of the product use for these values.
        F110_5 = MS
    };

    public enum SchlageKeypadTypes
    {
        None,
        AsciiOddParityMsbFirst,
        FourBitsPerKey,
        EightBitsPerKey
    };

    public enum SchlageLockFunctions
    {
        None, Classroom, Office, Privacy, Apartment,
        // Names other parts of the product use for these values.
        Invalid = None
    };

    public enum LockOperationTypes
    {
        StoreRoom,
        ClassRoom,
        Office,
        Dorm,
        Apartment,
        Privacy
    };

    public enum DorveviaReaderTypes
    {
        Wiegand,
        ClockAndData,
        WiegandWithMagStripe,
        ClockAndDataWithMagStripe,
        F2F,
        SupervisedF2F,
        SupervisedF2FInputsAtReader,
        // Values the client (005) uses that the server's enum lacks.
        TypeElevatorController,
    };

    public enum ReaderSensitivities
    {
        Normal,
        High,
        /// <summary>
        /// Position gives the stored value, so new sensitivities belong at the end.
        /// </summary>
        Max,
    };

    /// <summary>
    /// Comparison values are used when decoding status responses.
    /// </summary>
    public enum PointStatusEnum
    {
        /// <summary>
        /// The order matters because decoded status bytes are compared with these values:
        /// Unassigned is 0 through FutureRx4 at 7.
        /// </summary>
        Unassigned,
        Short,
        Open,
        Normal,
        Missing,
        FaultRx2,
        FutureRx3,
        FutureRx4,

        /// <summary>
        /// No status yet or unknown
        /// </summary>
        Unknown = 255
    };

    public enum SecureSocketOptions
    {
        None,
        Auto,
        SslOnConnect,
        StartTls,
        StartTlsWhenAvailable
    };

    public enum VerticalAlignmentTypes
    {
        None,
        Top,
        Center,
        Bottom
    };

    /// <summary>
    /// Values are stored by position, so Unconfirmed is 0 and is also the default for a new visit.
    /// </summary>
    public enum VisitStatus
    {
        Unconfirmed,
        Confirmed,
        Cancelled,
        // Values the client (005) uses that the server's enum lacks.
        Active,
        Passed,
        Scheduled
    };

}
