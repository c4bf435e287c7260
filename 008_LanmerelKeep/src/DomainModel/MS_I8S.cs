/*
 * Allows up to 8 inputs, including input subclasses; every other peripheral type, and null, gets
 * 0.
 */
using System;

namespace Lanmerel.Keep.DomainModel
{
    public class MS_I8S : DorveviaDownstream
    {
        public override int GetMaxPeripheral (Type type)
        {
            if  (typeof(DorveviaInput).IsAssignableFrom (type))
            {
                return 8;
            }
            return 0;
        }
    }
}
