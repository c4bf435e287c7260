/*
 * Lp3200 controller model, the mirror of Ep2500. It names Ep2500 as compatible and declares the
 * same ports and limits under the LP3200 prefix.
 */
using System;
using MongoDB.Bson.Serialization.Attributes;

namespace Lanmerel.Keep.DomainModel
{
    public class Lp3200 : DorveviaController
    {
        public override string CompatibleType()
        {
            return "Ep2500";
        }

        /// <summary>
        /// Three ports, rebuilt on each call. Board port 2 is physical 1, driver 0. The network
        /// virtual port is physical 4, driver 2. Board port 3 is physical 2, driver 1. Each takes
        /// 32 devices, 96 in all.
        /// </summary>
        public override CommunicationPortDefinition[] GetCommunicationPortDefinitions()
        {
            return new[]
            {
                new CommunicationPortDefinition
                {
                    CommonName = "LP3200 Port 2",
                    PhysicalNumber = 1,
                    DriverNumber = 0,
                    BoardPort = "2",
                    IsInternal = false,
                    IsNetwork = false,
                    NumberOfDownstreamDevices = 32
                },
                new CommunicationPortDefinition
                {
                    CommonName = "LP3200 Virtual Port (Network)",
                    PhysicalNumber = 4,
                    DriverNumber = 2,
                    BoardPort = "N/A",
                    IsInternal = false,
                    IsNetwork = true,
                    NumberOfDownstreamDevices = 32
                },
                new CommunicationPortDefinition
                {
                    CommonName = "LP3200 Port 3",
                    PhysicalNumber = 2,
                    DriverNumber = 1,
                    BoardPort = "3",
                    IsInternal = false,
                    IsNetwork = false,
                    NumberOfDownstreamDevices = 32
                }
            };
        }

        /// <summary>
        /// The first matching test wins. A DorveviaDownstream gets 96, a type matching only
        /// DorveviaReader gets 64, and an unlisted type gets 0.
        /// </summary>
        public override int GetMaxPeripheral(Type type)
        {
            if (typeof(DorveviaDownstream).IsAssignableFrom(type)) return 96;
            if (typeof(DorveviaReader).IsAssignableFrom(type)) return 64;
            if (typeof(DorveviaInput).IsAssignableFrom(type)) return 2048;
            if (typeof(DorveviaOutput).IsAssignableFrom(type)) return 2048;

            return 0;
        }
    }
}
