/*
 * Pairs a unique string identifier with a creation DateTime.
 */
using System;

namespace Lanmerel.Keep.Dorvevia.Models
{
    public class ConnectionMeta
    {
        public string UniqueId { get; set; }
        public DateTime CreatedOn { get; set; }
    }
}
