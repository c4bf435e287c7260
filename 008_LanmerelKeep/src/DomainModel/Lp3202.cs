/*
 * Lp3202 controller model, the mirror of Ep1502. It names Ep1502 as compatible and declares the
 * same ports and limits under the LP3202 prefix.
 */
using System;
using MongoDB.Bson.Serialization.Attributes;

namespace Lanmerel.Keep.DomainModel
{
    public class Lp3202 : DorveviaController
    {
        public override string CompatibleType()
        {
            return "Ep1502";
        }

        /// <summary>
        /// Three ports, rebuilt on each call. Board port 2 is physical 1, driver 1, 32 devices. The
        /// internal port is physical 3, driver 0, 1 device. The network virtual port is physical 4,
        /// driver 2, 32 devices.
        /// </summary>
        public override CommunicationPortDefinition[] GetCommunicationPortDefinitions()
        {
            return new[]
            {
                new CommunicationPortDefinition
                {
                    CommonName = "LP3202 Port 2",
                    PhysicalNumber = 1,
                    DriverNumber = 1,
                    BoardPort = "2",
                    IsInternal = false,
                    IsNetwork = false,
                    NumberOfDownstreamDevices = 32
                },
                new CommunicationPortDefinition
                {
                    CommonName = "LP3202 Internal Port",
                    PhysicalNumber = 3,
                    DriverNumber = 0,
                    BoardPort = "Internal",
                    IsInternal = true,
                    IsNetwork = false,
                    NumberOfDownstreamDevices = 1
                },
                new CommunicationPortDefinition
                {
                    CommonName = "LP3202 Virtual Port (Network)",
                    PhysicalNumber = 4,
                    DriverNumber = 2,
                    BoardPort = "N/A",
                    IsInternal = false,
                    IsNetwork = true,
                    NumberOfDownstreamDevices = 32
                }
            };
        }

        /// <summary>
        /// The first matching test wins. A DorveviaDownstream gets 65, a type matching only
        /// DorveviaReader gets 64, and an unlisted type gets 0.
        /// </summary>
        public override int GetMaxPeripheral(Type type)
        {
            if (typeof(DorveviaDownstream).IsAssignableFrom(type)) return 65;
            if (typeof(DorveviaReader).IsAssignableFrom(type)) return 64;
            if (typeof(DorveviaInput).IsAssignableFrom(type)) return 2048;
            if (typeof(DorveviaOutput).IsAssignableFrom(type)) return 2048;

            return 0;
        }
    }
}
