/*
 * Downstream board with caps of 2 readers, 8 inputs and 4 outputs, and 0 for any other type.
 */
using System;

namespace Lanmerel.Keep.DomainModel
{
    public class Ep1502OnBoard : DorveviaDownstream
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
        /// Lp3202OnBoard returns this class name in turn. The numbers in the two names differ, so
        /// the pairing rests only on these strings, and a rename must update both.
        /// </summary>
        public override string CompatibleType()
        {
            return "Lp3202OnBoard";
        }
    }
}
