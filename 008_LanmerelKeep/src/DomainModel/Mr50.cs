/*
 * Board type holding one reader, two inputs and two outputs. The reader check comes first, so a
 * type that matches several bases gets the reader limit.
 */
using System;

namespace Lanmerel.Keep.DomainModel
{
    public class Mr50 : DorveviaDownstream
    {
        public override int GetMaxPeripheral(Type type)
        {
            if (typeof(DorveviaReader).IsAssignableFrom(type))
            {
                return 1;
            } else if(typeof(DorveviaInput).IsAssignableFrom(type))
            {
                return 2;
            } else if(typeof(DorveviaOutput).IsAssignableFrom(type))
            {
                return 2;
            }
            return 0;

        }
    }
}
