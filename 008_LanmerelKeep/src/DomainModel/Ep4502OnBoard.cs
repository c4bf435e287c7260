/*
 * Downstream board with caps of 2 readers, 8 inputs and 4 outputs, and 0 for every other type.
 */
using System;

namespace Lanmerel.Keep.DomainModel
{
    public class Ep4502OnBoard : DorveviaDownstream
    {
        public override int GetMaxPeripheral(Type type)
        {
            if (typeof(DorveviaReader).IsAssignableFrom(type))
            {
                return 2;
            }
            if (typeof(DorveviaInput).IsAssignableFrom(type))
            {
                return 8;
            }
            return typeof(DorveviaOutput).IsAssignableFrom(type) ? 4 : 0;
        }

        /// <summary>
        /// Lp4502OnBoard returns this class name back, so the pairing is symmetric, and renaming
        /// either class means updating both string literals.
        /// </summary>
        public override string CompatibleType()
        {
            return "Lp4502OnBoard";
        }
    }
}
