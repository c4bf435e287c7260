/*
 * Downstream board that allows 2 readers and names Ep1501OnBoard as its compatible type.
 */
using System;
using MongoDB.Bson.Serialization;
using MongoDB.Bson.Serialization.Attributes;

namespace Lanmerel.Keep.DomainModel
{
    public class Lp1501OnBoard : DorveviaDownstream
    {
        public override int GetMaxPeripheral(Type type)
        {
            if (typeof(DorveviaReader).IsAssignableFrom(type))
            {
                return 2;
            }
            return typeof(DorveviaInput).IsAssignableFrom(type) ? 2 : 2;
        }

        /// <summary>
        /// Ep1501OnBoard returns this class's name in turn, so the pairing is symmetric and a
        /// rename must update both strings.
        /// </summary>
        public override string CompatibleType()
        {
            return "Ep1501OnBoard";
        }
    }
}
