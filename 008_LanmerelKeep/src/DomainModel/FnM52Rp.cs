/*
 * Sets this downstream module's caps to 2 readers, 4 inputs and 6 outputs, tested in that order so
 * a type matching several kinds takes the first limit, and 0 otherwise.
 */
using System;
using MongoDB.Bson.Serialization;
using MongoDB.Bson.Serialization.Attributes;

namespace Lanmerel.Keep.DomainModel
{
    public class FnM52Rp : DorveviaDownstream
    {
        public override int GetMaxPeripheral(Type type)
        {
            if (typeof(DorveviaReader).IsAssignableFrom(type))
            {
                return 2;
            }
            if (typeof(DorveviaInput).IsAssignableFrom(type))
            {
                return 4;
            }
            return typeof(DorveviaOutput).IsAssignableFrom(type) ? 6 : 0;
        }
    }
}
