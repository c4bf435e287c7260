/*
 * Board type holding up to 16 outputs, subclasses included, and zero of any other type.
 */
using System;

namespace Lanmerel.Keep.DomainModel
{
    public class Mr16Out : DorveviaDownstream
    {
        public override int GetMaxPeripheral(Type type)
        {
            if (typeof(DorveviaOutput).IsAssignableFrom(type))
            {
                return 16;
            }
            return 0;

        }
    }
}
