/*
 * Board type holding up to 16 inputs and 2 outputs, counting subclasses of each, and no other
 * peripheral type.
 */
using System;

namespace Lanmerel.Keep.DomainModel
{
    public class Mr16In : DorveviaDownstream
    {
        public override int GetMaxPeripheral(Type type)
        {
            if (typeof(DorveviaInput).IsAssignableFrom(type))
            {
                return 16;
            }
            if (typeof(DorveviaOutput).IsAssignableFrom(type))
            {
                return 2;
            }
            return 0;

        }
    }
}
