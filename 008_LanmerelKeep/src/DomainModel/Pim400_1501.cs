/*
 * Controller with a single non-network communication port that takes one downstream device. This
 * matches its downstream cap of 1, and the same controller also sets limits for readers, inputs
 * and outputs.
 */
using System;
using MongoDB.Bson.Serialization;
using MongoDB.Bson.Serialization.Attributes;

namespace Lanmerel.Keep.DomainModel
{
    public class Pim400_1501 : DorveviaController
    {
        public override CommunicationPortDefinition[] GetCommunicationPortDefinitions()
        {
            return new[]
            {
                new CommunicationPortDefinition { CommonName = "PIM400-1501", PhysicalNumber = 1, DriverNumber = 0, BoardPort = "1", IsInternal = false, IsNetwork = false, NumberOfDownstreamDevices = 1 },
            };
        }
        /// <summary>
        /// Downstream types are tested before reader, input and output, so a downstream gets 1,
        /// then readers get 16, inputs 32, outputs 16, and any other type 0.
        /// </summary>
        public override int GetMaxPeripheral(Type type)
        {
            if (typeof(DorveviaDownstream).IsAssignableFrom(type))
            {
                return 1;
            }
            if (typeof(DorveviaReader).IsAssignableFrom(type))
            {
                return 16;
            }
            if (typeof(DorveviaInput).IsAssignableFrom(type))
            {
                return 32;
            }
            return typeof(DorveviaOutput).IsAssignableFrom(type) ? 16 : 0;
        }
    }
}
