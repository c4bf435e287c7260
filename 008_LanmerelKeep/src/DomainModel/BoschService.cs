/*
 * KeepObject carrying a serial number and an optional last ping time.
 */
using System;

namespace Lanmerel.Keep.DomainModel
{
    public class BoschService : KeepObject
    {
        public string SerialNumber { get; set; }

        public DateTime? LastPing { get; set; }
    }
}
