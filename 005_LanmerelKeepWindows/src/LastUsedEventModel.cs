/*
 * Records the last use of a card: the encoded card number as a long, the person key, when it
 * occurred, and a short message.
 */
using System;

namespace Lanmerel.Keep.Windows
{
    public class LastUsedEventModel
    {
        public long EncodedCardNumber { get; set; }
        public string PersonKey { get; set; }
        public DateTime OccurredOn { get; set; }
        public string MessageShort { get; set; }
    }
}
