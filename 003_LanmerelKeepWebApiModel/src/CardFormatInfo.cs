/*
 * Card format layout: the total bit count, then a start position and a length for the facility
 * code, card number, issue code and even and odd parity bits. It also holds an offset, a fixed
 * facility code, a minimum number of card-number digits, and flags for magnetic format, bit and
 * byte reversal, large-number encoding, a special 37-bit parity check and 200-to-128-bit
 * conversion.
 */
using System;

namespace Lanmerel.Keep.WebApi.Model
{
    public class CardFormatInfo : BaseInfo
    {
        public Int32 NumberOfBits { get; set; }
        public Int32 FacilityCodeStartingAt { get; set; }
        public Int32 FacilityCodeLength { get; set; }
        public Int32 CardNumberStartingAt { get; set; }
        public Int32 CardNumberLength { get; set; }
        public Int32 IssueCodeStartingAt { get; set; }
        public Int32 IssueCodeLength { get; set; }
        public Int32 EvenParityBitsStartingAt { get; set; }
        public Int32 EvenParityBitsLength { get; set; }
        public Int32 OddParityBitsStartingAt { get; set; }
        public Int32 OddParityBitsLength { get; set; }
        public Int32 Offset { get; set; }
        public Boolean MagneticFormat { get; set; }
        public Int32 FacilityCode { get; set; }
        public Int32 MinCardNumberDigits { get; set; }
        public Boolean ReverseBitStream { get; set; }
        public Boolean CardFieldAsLargeEncodedNumber { get; set; }
        public Boolean ReverseBytes { get; set; }
        public Boolean EnableSpecial37BitParityCheck { get; set; }
        public Boolean ShouldConvert200BitTo128 { get; set; }
    }
}
