/*
 * Allows up to 16 inputs and 2 outputs but no readers; subclasses match through IsAssignableFrom,
 * and any other type gets 0.
 */
using System;

namespace Lanmerel.Keep.DomainModel
{
    public class Pro32In : DorveviaDownstream
    {
         public override int GetMaxPeripheral (Type type)
        {
            if  (typeof(DorveviaInput).IsAssignableFrom (type))
            {
                return 16;
            }
            if  (typeof(DorveviaOutput).IsAssignableFrom (type))
            {
                return 2;
            }
            return 0;            
        }


    }
}
