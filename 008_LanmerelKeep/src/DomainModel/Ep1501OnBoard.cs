/*
 * Downstream board that allows 2 readers and names Lp1501OnBoard as its compatible type.
 * Lp1501OnBoard names this class back, so the two strings change together.
 */
using System;

namespace Lanmerel.Keep.DomainModel
{
    public class Ep1501OnBoard : DorveviaDownstream
    {
        public override int GetMaxPeripheral(Type type)
        {
            if (typeof(DorveviaReader).IsAssignableFrom(type))
            {
                return 2;
            }
            return typeof(DorveviaInput).IsAssignableFrom(type) ? 2 : 2;
        }

        public override string CompatibleType()
        {
            return "Lp1501OnBoard";
        }
    }
}
