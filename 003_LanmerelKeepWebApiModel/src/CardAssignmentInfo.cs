using System;

namespace Lanmerel.Keep.WebApi.Model
{
    public class CardAssignmentInfo : Item
    {
        public long EncodedCardNumber { get; set; }
        public string DisplayCardNumber { get; set; }
        public DateTime ActiveOn { get; set; }
        public DateTime ExpiresOn { get; set; }
        public string PinCode { get; set; }
        public bool AntiPassbackExempt { get; set; }
        public bool ExtendedAccess { get; set; }
        public bool PinExempt { get; set; }
        public bool IsDisabled { get; set; }
        public int ManagerLevel { get; set; }
        public int? OriginalUseCount { get; set; }
        public int CurrentUseCount { get; set; }
        public string Note { get; set; }
        public string HexValue { get; set; }
        public int? RecordId { get; set; }
        public LastUsedItem LastUsed { get; set; }
        public long OrigoCredentialId { get; set; }
        public String Key { get; set; }
    }

    public class LastUsedItem
    {
        public DateTime LastUsedOn { get; set; }
        public string SeenOnEventKey { get; set; }
        public string Reader { get; set; }
        public string MessageLong { get; set; }
        public string MessageShort { get; set; }
    }
}
