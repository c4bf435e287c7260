using System;

namespace Lanmerel.Keep.WebApi.Model
{
    /// <summary>
    /// The infobase Metadata contents for a Kone elevator device.
    /// </summary>
    public class ElevatorOutputMeta
    {
        /// <summary>
        /// RelayTimeMin and RelayTimeMax bound the relay time for RelayNumber.
        /// </summary>
        public Int32 RelayNumber { get; set; }
        public Int32 RelayTimeMin { get; set; }
        public Int32 RelayTimeMax { get; set; }
    }
}
