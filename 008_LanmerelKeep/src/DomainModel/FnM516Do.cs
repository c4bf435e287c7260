/*
 * Downstream module that accepts only output peripherals, up to 16, while readers, inputs and any
 * other type get 0.
 */
using System;
using MongoDB.Bson.Serialization;
using MongoDB.Bson.Serialization.Attributes;

namespace Lanmerel.Keep.DomainModel
{
    public class FnM516Do : DorveviaDownstream
    {
        public override int GetMaxPeripheral(Type type)
        {
            return typeof(DorveviaOutput).IsAssignableFrom(type) ? 16 : 0;
        }
    }
}
