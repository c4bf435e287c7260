/*
 * Lp1501 controller model, the mirror of Ep1501. It names Ep1501 as compatible and declares the
 * same ports and limits under the LP1501 prefix.
 */
using System;
using Lanmerel.Keep.WebApi.Helpers;
using MongoDB.Bson.Serialization.Attributes;

namespace Lanmerel.Keep.DomainModel
{
    public class Lp1501 : DorveviaController
    {
        public override string CompatibleType()
        {
            return "Ep1501";
        }

        /// <summary>
        /// Three ports, rebuilt on each call. The network virtual port is physical 4, driver 2, 16
        /// devices. The internal port is physical 3, driver 0, 1 device. Board port 2 is physical
        /// 1, driver 1, 8 devices.
        /// </summary>
        public override CommunicationPortDefinition[] GetCommunicationPortDefinitions()
        {
            return new[]
            {
                new CommunicationPortDefinition
                {
                    CommonName = "LP1501 Virtual Port (Network)",
                    PhysicalNumber = 4,
                    DriverNumber = 2,
                    BoardPort = "N/A",
                    IsInternal = false,
                    IsNetwork = true,
                    NumberOfDownstreamDevices = 16
                },
                new CommunicationPortDefinition
                {
                    CommonName = "LP1501 Internal Port",
                    PhysicalNumber = 3,
                    DriverNumber = 0,
                    BoardPort = "Internal",
                    IsInternal = true,
                    IsNetwork = false,
                    NumberOfDownstreamDevices = 1
                },
                new CommunicationPortDefinition
                {
                    CommonName = "LP1501 Port 2",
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
        /// Tests run in order and the first match wins. Downstream and reader types both get 17,
        /// and a type outside all four hierarchies gets 0.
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
