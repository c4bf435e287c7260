/*
 * Caps peripherals on this board at 1 reader, 2 inputs and 2 outputs; subclasses match through
 * IsAssignableFrom, and a null or unrelated type gets 0.
 */
using System;

namespace Lanmerel.Keep.DomainModel
{
    public class Pw5K1R1 : DorveviaDownstream
    {
         public override int GetMaxPeripheral (Type type)
        {
            if  (typeof(DorveviaReader).IsAssignableFrom (type))
            {
                return 1;
            }
            if  (typeof(DorveviaInput).IsAssignableFrom (type))
            {
                return 2;
            }
            if  (typeof(DorveviaOutput).IsAssignableFrom (type))
            {
                return 2;
            }
            return 0;             
        }
    }
}
