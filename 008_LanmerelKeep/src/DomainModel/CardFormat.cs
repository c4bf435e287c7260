/*
 * Holds a card format as a KeepObject. For the facility code, card number, issue code and even and
 * odd parity bits it stores a start position and a length, alongside a facility code value, flags
 * and options for bit and byte order.
 */
namespace Lanmerel.Keep.DomainModel
{
    public class CardFormat : KeepObject
    {
        /// <summary>
        /// Nothing in this class checks that each start-and-length pair fits within NumberOfBits or
        /// that the pairs don't overlap.
        /// </summary>
        public int NumberOfBits { get; set; }
        public int FacilityCodeStartingAt { get; set; }
        public int FacilityCodeLength { get; set; }
        public int CardNumberStartingAt { get; set; }
        public int CardNumberLength { get; set; }
        public int IssueCodeStartingAt { get; set; }
        public int IssueCodeLength { get; set; }
        public int EvenParityBitsStartingAt { get; set; }
        public int EvenParityBitsLength { get; set; }
        public int OddParityBitsStartingAt { get; set; }
        public int OddParityBitsLength { get; set; }
        public int Offset { get; set; }
        public bool MagneticFormat { get; set; }
        public int FacilityCode { get; set; }
        public int MinCardNumberDigits { get; set; }
        public bool ReverseBitStream { get; set; }
        public bool CardFieldAsLargeEncodedNumber { get; set; }
        public bool ReverseBytes { get; set; }
        public bool EnableSpecial37BitParityCheck { get; set; }
    }
}
