/*
 * Downstream module that accepts only input peripherals, up to 10, and gives every other type a
 * limit of 0.
 */
using System;
using MongoDB.Bson.Serialization;
using MongoDB.Bson.Serialization.Attributes;

namespace Lanmerel.Keep.DomainModel
{
    public class FnM510In : DorveviaDownstream
    {
        public override int GetMaxPeripheral(Type type)
        {
            return typeof(DorveviaInput).IsAssignableFrom(type) ? 10 : 0;
        }
    }
}
