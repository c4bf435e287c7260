/*
 * Ep1501 controller model. It names Lp1501 as compatible, and Lp1501 returns "Ep1501". The two
 * declare the same ports and limits under their own name prefix.
 */
using System;
using Lanmerel.Keep.WebApi.Helpers;
using MongoDB.Bson.Serialization.Attributes;

namespace Lanmerel.Keep.DomainModel
{
    public class Ep1501 : DorveviaController
    {
        public override string CompatibleType()
        {
            return "Lp1501";
        }

        /// <summary>
        /// Builds a new array on each call with three ports. The network virtual port is physical
        /// 4, driver 2, 16 devices. The internal port is physical 3, driver 0, 1 device. Board port
        /// 2 is physical 1, driver 1, 8 devices.
        /// </summary>
        public override CommunicationPortDefinition[] GetCommunicationPortDefinitions()
        {
            return new[]
            {
                new CommunicationPortDefinition
                {
                    CommonName = "EP1501 Virtual Port (Network)",
                    PhysicalNumber = 4,
                    DriverNumber = 2,
                    BoardPort = "N/A",
                    IsInternal = false,
                    IsNetwork = true,
                    NumberOfDownstreamDevices = 16
                },
                new CommunicationPortDefinition
                {
                    CommonName = "EP1501 Internal Port",
                    PhysicalNumber = 3,
                    DriverNumber = 0,
                    BoardPort = "Internal",
                    IsInternal = true,
                    IsNetwork = false,
                    NumberOfDownstreamDevices = 1
                },
                new CommunicationPortDefinition
                {
                    CommonName = "EP1501 Port 2",
                    PhysicalNumber = 1,
                    DriverNumber = 1,
                    BoardPort = "2",
                    IsInternal = false,
                    IsNetwork = false,
                    NumberOfDownstreamDevices = 8
                }
            };
        }

        /// <summary>
        /// Tests run in order and the first match wins. A type outside the four hierarchies, for
        /// example an unrelated class, gets 0.
        /// </summary>
        public override int GetMaxPeripheral(Type type)
        {
            if (typeof(DorveviaDownstream).IsAssignableFrom(type)) return 17;
            if (typeof(DorveviaReader).IsAssignableFrom(type)) return 17;
            if (typeof(DorveviaInput).IsAssignableFrom(type)) return 2048;
            if (typeof(DorveviaOutput).IsAssignableFrom(type)) return 2048;

            return 0;
        }
    }
}
