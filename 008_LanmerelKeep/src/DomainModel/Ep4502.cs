/*
 * Ep4502 controller model. It has four ports where most models here have three. It also carries a
 * block of stored properties, including the InstalledPackages array, and declares
 * IInstalledPackages. Lp4502 repeats the same ports, limits and properties.
 */
using System;
using Lanmerel.Keep.WebApi.Helpers;
using MongoDB.Bson.Serialization.Attributes;

namespace Lanmerel.Keep.DomainModel
{
    /// <summary>
    /// Ep4502 controller model. It pairs with Lp4502, and only these two may carry
    /// DestinationDispatchSettings, as enforced in DorveviaController.
    /// </summary>
    public class Ep4502 : DorveviaController, IInstalledPackages
    {
        public override string CompatibleType()
        {
            return "Lp4502";
        }

        /// <summary>
        /// Four ports, rebuilt on each call, with driver numbers 0 to 3 each used once. The
        /// internal port is physical 3 on driver 3, whereas the three-port models with an internal
        /// port put it on driver 0.
        /// </summary>
        public override CommunicationPortDefinition[] GetCommunicationPortDefinitions()
        {
            return new[]
            {
                new CommunicationPortDefinition
                {
                    CommonName = "EP4502 Port 2",
                    PhysicalNumber = 1,
                    DriverNumber = 0,
                    BoardPort = "2",
                    IsInternal = false,
                    IsNetwork = false,
                    NumberOfDownstreamDevices = 32
                },
                new CommunicationPortDefinition
                {
                    CommonName = "EP4502 Port 3",
                    PhysicalNumber = 2,
                    DriverNumber = 1,
                    BoardPort = "3",
                    IsInternal = false,
                    IsNetwork = false,
                    NumberOfDownstreamDevices = 32
                },
                new CommunicationPortDefinition
                {
                    CommonName = "EP4502 Virtual Port (Network)",
                    PhysicalNumber = 4,
                    DriverNumber = 2,
                    BoardPort = "N/A",
                    IsInternal = false,
                    IsNetwork = true,
                    NumberOfDownstreamDevices = 32
                },
                new CommunicationPortDefinition
                {
                    CommonName = "EP4502 Internal Port",
                    PhysicalNumber = 3,
                    DriverNumber = 3,
                    BoardPort = "Internal",
                    IsInternal = true,
                    IsNetwork = false,
                    NumberOfDownstreamDevices = 1
                }
            };
        }

        /// <summary>
        /// The first matching test wins. A DorveviaDownstream gets 97, one more than the Ep2500
        /// family. A type matching only DorveviaReader gets 64, and an unlisted type gets 0.
        /// </summary>
        public override int GetMaxPeripheral(Type type)
        {
            if (typeof(DorveviaDownstream).IsAssignableFrom(type)) return 97;
            if (typeof(DorveviaReader).IsAssignableFrom(type)) return 64;
            if (typeof(DorveviaInput).IsAssignableFrom(type)) return 2048;
            if (typeof(DorveviaOutput).IsAssignableFrom(type)) return 2048;

            return 0;
        }

        #region NON-CONFIGURABLE PROPERTIES

        /// <summary>
        /// These are plain stored properties with no checks in this class. Value types default to
        /// false or 0, and reference and nullable types to null, until set.
        /// </summary>
        public bool EnableBacnet { get; set; }
        public int DeviceInstance { get; set; }
        public int BacnetPort { get; set; }
        public string FdAddress { get; set; }
        /// <summary>
        /// Nullable, so an unset lifetime stays distinct from 0.
        /// </summary>
        public int? FdLifeTime { get; set; }
        public AuxAuxiliaryAuthenticationModule AuxAuxiliaryAuthenticationModule { get; set; }
        /// <summary>
        /// There is no initializer, so this is null rather than empty until assigned, unlike
        /// ActivePorts in the base class.
        /// </summary>
        public ControllerPackage[] InstalledPackages { get; set; }

        #endregion
    }
}
