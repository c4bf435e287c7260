/*
 * MS_ICS controller model. It keeps the default CompatibleType, so it answers "MS_ICS", and it has
 * three ports of 32 devices each.
 */
using System;
using Lanmerel.Keep.WebApi.Helpers;
using MongoDB.Bson.Serialization.Attributes;

namespace Lanmerel.Keep.DomainModel
{
    public class MS_ICS : DorveviaController
    {
        /// <summary>
        /// Unlike the other three-port models, the first port is board port "1", the 34-pin port,
        /// on physical 1, driver 0. Board port "2" is on physical 2, driver 1, and the network
        /// virtual port is on physical 4, driver 2.
        /// </summary>
        public override CommunicationPortDefinition[] GetCommunicationPortDefinitions()
        {
            return new[]
            {
                new CommunicationPortDefinition
                {
                    CommonName = "FN-MS-ICS 34-pin Port",
                    PhysicalNumber = 1,
                    DriverNumber = 0,
                    BoardPort = "1",
                    IsInternal = false,
                    IsNetwork = false,
                    NumberOfDownstreamDevices = 32
                },
                new CommunicationPortDefinition
                {
                    CommonName = "FN-MS-ICS Virtual Port (Network)",
                    PhysicalNumber = 4,
                    DriverNumber = 2,
                    BoardPort = "N/A",
                    IsInternal = false,
                    IsNetwork = true,
                    NumberOfDownstreamDevices = 32
                },
                new CommunicationPortDefinition
                {
                    CommonName = "FN-MS-ICS Port 2",
                    PhysicalNumber = 2,
                    DriverNumber = 1,
                    BoardPort = "2",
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
