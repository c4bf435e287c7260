/*
 * Caps this downstream module at 8 readers, 16 inputs and 8 outputs, with the reader test first
 * and the output test last, and at 0 for any other type.
 */
using System;
using MongoDB.Bson.Serialization;
using MongoDB.Bson.Serialization.Attributes;

namespace Lanmerel.Keep.DomainModel
{
    public class FnM58Rp : DorveviaDownstream
    {
        public override int GetMaxPeripheral(Type type)
        {
            if (typeof(DorveviaReader).IsAssignableFrom(type))
            {
                return 8;
            }
            if (typeof(DorveviaInput).IsAssignableFrom(type))
            {
                return 16;
            }
            return typeof(DorveviaOutput).IsAssignableFrom(type) ? 8 : 0;
        }
    }
}
