/*
 * Caps peripherals on this gateway at 10 readers, 20 inputs and 10 outputs; subclasses match
 * through IsAssignableFrom, and a null or unrelated type gets 0.
 */
using System;

namespace Lanmerel.Keep.DomainModel
{
    public class NdeGateway : DorveviaDownstream
    {
         public override int GetMaxPeripheral (Type type)
        {
            if  (typeof(DorveviaReader).IsAssignableFrom (type))
            {
                return 10;
            }
            if  (typeof(DorveviaInput).IsAssignableFrom (type))
            {
                return 20;
            }
            if  (typeof(DorveviaOutput).IsAssignableFrom (type))
            {
                return 10;
            }
            return 0;            
        }

    }
}
