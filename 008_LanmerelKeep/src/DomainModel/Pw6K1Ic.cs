/*
 * Controller declaring two non-network board ports and one network virtual port, with caps per
 * peripheral kind. Each port allows 32 downstream devices, so the three ports give 3 × 32 = 96,
 * the same figure as the downstream cap.
 */
using System;
using MongoDB.Bson.Serialization;
using MongoDB.Bson.Serialization.Attributes;

namespace Lanmerel.Keep.DomainModel
{
    public class Pw6K1Ic : DorveviaController
    {
        /// <summary>
        /// Entries are not ordered by DriverNumber: Port 3 (DriverNumber 1) comes before Port 2
        /// (DriverNumber 0), and the network port (DriverNumber 2) is last.
        /// </summary>
        public override CommunicationPortDefinition[] GetCommunicationPortDefinitions()
        {
            return new[]
            {
                new CommunicationPortDefinition { CommonName = "PW6K1IC Port 3", PhysicalNumber = 2, DriverNumber = 1, BoardPort = "3", IsInternal = false, IsNetwork = false, NumberOfDownstreamDevices = 32 },
                new CommunicationPortDefinition { CommonName = "PW6K1IC Port 2", PhysicalNumber = 1, DriverNumber = 0, BoardPort = "2", IsInternal = false, IsNetwork = false, NumberOfDownstreamDevices = 32 },
                new CommunicationPortDefinition { CommonName = "PW6K1IC Virtual Port (Network)", PhysicalNumber = 4, DriverNumber = 2, BoardPort = "N/A", IsInternal = false, IsNetwork = true, NumberOfDownstreamDevices = 32 }
            };
        }
        /// <summary>
        /// The first match wins, with downstream checked before reader, input and output: 96, 64,
        /// 2048 and 2048 respectively, and 0 for anything else.
        /// </summary>
        public override int GetMaxPeripheral(Type type)
        {
            if (typeof(DorveviaDownstream).IsAssignableFrom(type))
            {
                return 96;
            }
            if (typeof(DorveviaReader).IsAssignableFrom(type))
            {
                return 64;
            }
            if (typeof(DorveviaInput).IsAssignableFrom(type))
            {
                return 2048;
            }
            return typeof(DorveviaOutput).IsAssignableFrom(type) ? 2048 : 0;
        }
    }
}
