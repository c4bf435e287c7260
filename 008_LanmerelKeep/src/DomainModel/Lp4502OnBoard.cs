/*
 * Downstream board with caps of 2 readers, 8 inputs and 4 outputs, and 0 for all other types.
 */
using System;

namespace Lanmerel.Keep.DomainModel
{
    public class Lp4502OnBoard : DorveviaDownstream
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
        /// Ep4502OnBoard returns this class name back, so the two literals form a matched pair that
        /// must be edited together.
        /// </summary>
        public override string CompatibleType()
        {
            return "Ep4502OnBoard";
        }
    }
}
