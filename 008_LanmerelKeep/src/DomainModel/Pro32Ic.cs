/*
 * Controller with three communication ports, two non-network board ports and one network virtual
 * port, together with caps on each kind of peripheral attached to it. The port list and the
 * downstream cap agree: each port takes up to 32 downstream devices, so the three ports give 3 ×
 * 32 = 96.
 */
using System;
using MongoDB.Bson.Serialization;
using MongoDB.Bson.Serialization.Attributes;

namespace Lanmerel.Keep.DomainModel
{
    public class Pro32Ic : DorveviaController
    {
        /// <summary>
        /// The array lists Port 3 before Port 2, so a caller reading by position meets DriverNumber
        /// 1 first, and DriverNumber 0 comes second.
        /// </summary>
        public override CommunicationPortDefinition[] GetCommunicationPortDefinitions()
        {
            return new[]
            {
                new CommunicationPortDefinition { CommonName = "PRO32IC Port 3", PhysicalNumber = 2, DriverNumber = 1, BoardPort = "3", IsInternal = false, IsNetwork = false, NumberOfDownstreamDevices = 32 },
                new CommunicationPortDefinition { CommonName = "PRO32IC Port 2", PhysicalNumber = 1, DriverNumber = 0, BoardPort = "2", IsInternal = false, IsNetwork = false, NumberOfDownstreamDevices = 32 },
                new CommunicationPortDefinition { CommonName = "PRO32IC Virtual Port (Network)", PhysicalNumber = 4, DriverNumber = 2, BoardPort = "N/A", IsInternal = false, IsNetwork = true, NumberOfDownstreamDevices = 32 },
            };
        }
        /// <summary>
        /// Downstream is tested first, then the others: 96 downstream devices, 64 readers, 2048
        /// inputs, 2048 outputs, and 0 for any other type.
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
