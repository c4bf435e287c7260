/*
 * Allows up to 8 outputs, including output subclasses; every other peripheral type, and null, gets
 * 0.
 */
using System;

namespace Lanmerel.Keep.DomainModel
{
    public class MS_R8S : DorveviaDownstream
    {
        public override int GetMaxPeripheral (Type type)
        {
            if  (typeof(DorveviaOutput).IsAssignableFrom (type))
            {
                return 8;
            }
            return 0;
        }
    }
}
