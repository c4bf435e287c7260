/*
 * Caps peripherals on this board at 4 readers, 8 inputs and 4 outputs; IsAssignableFrom also
 * matches subclasses, and a null or unrelated type gets 0.
 */
using System;

namespace Lanmerel.Keep.DomainModel
{
    public class MS_ACS : DorveviaDownstream
    {

        public override int GetMaxPeripheral (Type type)
        {
            if  (typeof(DorveviaReader).IsAssignableFrom (type))
            {
                return 4;
            }
            if  (typeof(DorveviaInput).IsAssignableFrom (type))
            {
                return 8;
            }
            if  (typeof(DorveviaOutput).IsAssignableFrom (type))
            {
                return 4;
            }
            return 0;            
        }

    }
}
