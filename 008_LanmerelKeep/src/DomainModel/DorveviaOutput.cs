using System;

namespace Lanmerel.Keep.DomainModel
{
    public class DorveviaOutput : DorveviaPeripheral
    {
        public DorveviaOutputModes Mode { get; set; }
        public int ActivationTime { get; set; }
        /// <summary>
        /// Returns DorveviaOutput even for subclasses, so they count against the output limit.
        /// </summary>
        public override Type GetPeripheralType()
        {
            return typeof(DorveviaOutput);
        }      
    }
}
