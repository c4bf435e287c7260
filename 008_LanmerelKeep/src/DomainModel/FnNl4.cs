/*
 * Downstream unit with 48 input and 48 output slots and no reader slots, since reader types fall
 * through to 0.
 */
using System;
using MongoDB.Bson.Serialization.Attributes;

namespace Lanmerel.Keep.DomainModel
{
    public class FnNl4 : DorveviaDownstream
    {
        public override int GetMaxPeripheral(Type type)
        {
            if (typeof(DorveviaInput).IsAssignableFrom(type))
            {
                return 48;
            }
            return typeof(DorveviaOutput).IsAssignableFrom(type) ? 48 : 0;
        }
        /// <summary>
        /// Plain settable strings with no checks in this class.
        /// </summary>
        public string IpAddress { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
    }
}
