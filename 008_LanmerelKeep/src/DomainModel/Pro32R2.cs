/*
 * Caps peripherals on this board at 2 readers, 8 inputs and 6 outputs; subclasses match through
 * IsAssignableFrom, and a null or unrelated type gets 0.
 */
using System;

namespace Lanmerel.Keep.DomainModel
{
    public class Pro32R2 : DorveviaDownstream
    {
         public override int GetMaxPeripheral (Type type)
        {
            if  (typeof(DorveviaReader).IsAssignableFrom (type))
            {
                return 2;
            }
            if  (typeof(DorveviaInput).IsAssignableFrom (type))
            {
                return 8;
            }
            if  (typeof(DorveviaOutput).IsAssignableFrom (type))
            {
                return 6;
            }
            return 0;           
        }
    }
}
