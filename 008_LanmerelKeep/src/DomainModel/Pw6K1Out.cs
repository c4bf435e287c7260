/*
 * Allows up to 16 outputs, including output subclasses; every other peripheral type, and null,
 * gets 0.
 */
using System;

namespace Lanmerel.Keep.DomainModel
{
    public class Pw6K1Out : DorveviaDownstream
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
