/*
 * Sets caps of 4 readers, 18 inputs and 12 outputs for this downstream module, with the first
 * matching kind winning and 0 for anything else.
 */
using System;
using MongoDB.Bson.Serialization;
using MongoDB.Bson.Serialization.Attributes;

namespace Lanmerel.Keep.DomainModel
{
    public class FnM5_2K : DorveviaDownstream
    {
        public override int GetMaxPeripheral(Type type)
        {
            if (typeof(DorveviaReader).IsAssignableFrom(type))
            {
                return 4;
            }
            if (typeof(DorveviaInput).IsAssignableFrom(type))
            {
                return 18;
            }
            return typeof(DorveviaOutput).IsAssignableFrom(type) ? 12 : 0;
        }
    }
}
