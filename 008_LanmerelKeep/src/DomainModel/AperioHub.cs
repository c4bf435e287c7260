/*
 * Sets this downstream device's peripheral caps: 8 for reader types, 24 for input types, 8 for
 * output types and 0 for any other type, with the first match winning.
 */
using System;
using MongoDB.Bson.Serialization;
using MongoDB.Bson.Serialization.Attributes;

namespace Lanmerel.Keep.DomainModel
{
    public class AperioHub : DorveviaDownstream
    {
        public override int GetMaxPeripheral(Type type)
        {
            if (typeof(DorveviaReader).IsAssignableFrom(type))
            {
                return 8;
            }
            if (typeof(DorveviaInput).IsAssignableFrom(type))
            {
                return 24;
            }
            return typeof(DorveviaOutput).IsAssignableFrom(type) ? 8 : 0;
        }
    }
}
