using System;

namespace Lanmerel.Keep.WebApi.Model
{
    /// <summary>
    /// The infobase Metadata contents for a Kone elevator device.
    /// </summary>
    public class ElevatorFloorsMeta 
    {
        /// <summary>
        /// Floor numbers the device serves.
        /// </summary>
        public Int32[] Floors { get; set; }
    }
}
