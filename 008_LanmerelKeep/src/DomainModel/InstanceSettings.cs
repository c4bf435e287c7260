namespace Lanmerel.Keep.DomainModel
{
    /// <summary>
    /// This object appended to the Instance Document
    /// </summary>
    public class InstanceSettings : KeepObject
    {
        public SecurityLevels SecurityLevel { get; set; }

        /// <summary>
        /// The maximum number of cardholder records allowed
        /// </summary>
        public int MaxCardHolders { get; set; }

        /// <summary>
        /// The maximum number of access levels that can be assigned to a cardholder
        /// </summary>
        public int MaxAccessLevelsPerCardHolder { get; set; }

        /// <summary>
        /// The maximum number of access levels that can be created
        /// </summary>
        public int MaxAccessLevels { get; set; }

        /// <summary>
        /// The maximum number of elevator access levels that can be created
        /// </summary>
        public int MaxElevatorAccessLevels { get; set; }

        /// <summary>
        /// The maximum number of elevator floors that can be created
        /// </summary>
        public int MaxElevatorFloors { get; set; }

        /// <summary>
        /// The number of ten-digitest added to the card number based on the card's issue-code
        /// </summary>
        public byte IssueCodeSize { get; set; }

        /// <summary>
        /// The minimum number of digits in a PIN code
        /// </summary>
        public int PinLength { get; set; }

        /// <summary>
        /// Duress Mode
        /// </summary>
        public int DuressMode { get; set; }

        /// <summary>
        /// Character Mask
        /// </summary>
        public int CharacterMask { get; set; }

        /// <summary>
        /// Admin Email Address
        /// </summary>
        public string AdminEmailAddress { get; set; }

        /// <summary>
        /// Elevator relay time
        /// </summary>
        public int ElevatorRelayTime { get; set; }

        /// <summary>
        /// Elevator push button time
        /// </summary>
        public int ElevatorPushButtonTime { get; set; }

        /// <summary>
        /// If switched on, instance will count the number of times a Card Holder access 
        /// any of the readers and comparing with the UseCount number in the Identity. They will no longer 
        /// gain access and the system will automatically lock them out once the UseCount is exceeded.
        /// </summary>
        public bool UseCountIsEnabled { get; set; }

        /// <summary>
        /// Enable holidays or not
        /// </summary>
        public bool MasterHolidayOptIn { get; set; }

        /// <summary>
        /// Backing field kept nullable so a missing value in the document falls back to the
        /// default.
        /// </summary>
        private int? disconnetTimeOut;
        /// <summary>
        /// The maximum time allowed between communication with an access controller before the system stops polling 
        /// the component for input, and sends a status message to connected clients. 
        /// The timeout can be any value from 5 seconds to 180 seconds (3 minutes).
        /// The default value is 60 seconds. 
        /// </summary>
        public int? DisconnectTimeout
        {
            // A stored null reads back as 60, so callers never see null; nothing here limits the
            // value to 5 through 180.
            get => disconnetTimeOut ?? 60;
            set => disconnetTimeOut = value;
        }

        /// <summary>
        /// Starts at 10000 in the default settings.
        /// </summary>
        public int TransactionNumber { get; set; }

        /// <summary>
        /// Defaults for a new instance. DisconnectTimeout is set to 60, the same value the getter
        /// returns for null.
        /// </summary>
        public static InstanceSettings CreateDefault()
        {
            return new InstanceSettings { 
                SecurityLevel = SecurityLevels.High,
                ElevatorRelayTime =  3,
                ElevatorPushButtonTime = 3,
                MaxCardHolders = 10000,
                MaxAccessLevelsPerCardHolder = 8,
                MaxAccessLevels = 128,
                MaxElevatorAccessLevels = 128,
                MaxElevatorFloors = 128,
                TransactionNumber = 10000,
                DisconnectTimeout = 60,
                IssueCodeSize = 0,
                PinLength = 4,
                DuressMode = 0,
                CharacterMask = 1  
            };
        }
    }
}
