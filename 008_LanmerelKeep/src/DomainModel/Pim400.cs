/*
 * Caps peripherals on this board at 16 readers, 32 inputs and 16 outputs; subclasses match through
 * IsAssignableFrom, and a null or unrelated type gets 0.
 */
using System;

namespace Lanmerel.Keep.DomainModel
{
    public class Pim400 : DorveviaDownstream
    {
         public override int GetMaxPeripheral (Type type)
        {
            if  (typeof(DorveviaReader).IsAssignableFrom (type))
            {
                return 16;
            }
            if  (typeof(DorveviaInput).IsAssignableFrom (type))
            {
                return 32;
            }
            if  (typeof(DorveviaOutput).IsAssignableFrom (type))
            {
                return 16;
            }
            return 0;            
        }

    }
}
