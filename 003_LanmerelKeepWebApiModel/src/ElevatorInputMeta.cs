using System;

namespace Lanmerel.Keep.WebApi.Model
{
    /// <summary>
    /// The infobase Metadata contents for a Kone elevator device.
    /// </summary>
    public class ElevatorInputMeta
    {
        /// <summary>
        /// Input number on the device.
        /// </summary>
        public Int32 InputNumber { get; set; }
    }
}
