using MongoDB.Bson;
using System;

namespace Lanmerel.Keep.DomainModel
{
    public class CardAssignment
    {
        public ObjectId Id { get; set; }

        /// <summary>
        /// An unsigned integer (up to 10 digits) that has been encoded with an internal algorithm.
        /// </summary>
        public long EncodedCardNumber { get; set; }

        /// <summary>
        /// A formatted string of the card number that the card reader wrote down (i.e.2001346236).
        /// </summary>
        public string DisplayCardNumber { get; set; }

        public DateTime ActiveOn { get; set; }

        public DateTime ExpiresOn { get; set; }

        /// <summary>
        /// an unsigned integer (up to 8 digits)
        /// </summary>
        public string PinCode { get; set; }

        /// <summary>
        /// true if this card holder is allowing passback
        /// </summary>
        public bool AntiPassbackExempt { get; set; }

        /// <summary>
        /// true if this Card holder will be allowed to hold the door open.
        /// </summary>
        public bool ExtendedAccess { get; set; }

        /// <summary>
        /// true if this card holder will be allowed to enter without a pin code
        /// </summary>
        public bool PinExempt { get; set; }

        /// <summary>
        /// true if this Card Holder is denied access to all system.
        /// </summary>
        public bool IsDisabled { get; set; }

        public int ManagerLevel { get; set; }

        /// <summary>
        /// Nullable so that a card with no use limit can be told apart from one with a limit of
        /// zero.
        /// </summary>
        public int? OriginalUseCount { get; set; }
        /// <summary>
        /// If greater than 0 the count of times Card Holder accessed 
        /// any of the readers.
        /// </summary>
        public int CurrentUseCount { get; set; }

        public string Note { get; set; }

        public string HexValue { get; set; }

        public int? RecordId { get; set; }

        /// <summary>
        /// Null until the card has been seen at a reader.
        /// </summary>
        public LastUsedItem LastUsed { get; set; }

        public long OrigoCredentialId { get; set; }
    }

    public class LastUsedItem
    {
        public DateTime LastUsedOn { get; set; }
        /// <summary>
        /// Points to the event that recorded this use.
        /// </summary>
        public ObjectId SeenOnEventId { get; set; }
        public string Reader { get; set; }
        public string MessageLong{get; set; }
        public string MessageShort{get; set; }
    }
}
