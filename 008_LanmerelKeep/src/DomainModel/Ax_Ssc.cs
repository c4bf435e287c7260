/*
 * Gives Ax_Ssc a fixed communication port layout and fixed peripheral limits, overriding the
 * DorveviaController members. GetCommunicationPortDefinitions builds the same four port
 * descriptions on every call. GetMaxPeripheral maps a peripheral type to the most instances
 * allowed. Neither method reads instance state, so their results never vary between Ax_Ssc
 * objects.
 */
using System;

namespace Lanmerel.Keep.DomainModel
{
    public partial class Ax_Ssc : DorveviaController
    {
        #region COMMUNICATION PORTS DEFINITION

        public override CommunicationPortDefinition[] GetCommunicationPortDefinitions()
        {
            // DriverNumber runs 0 to 3 in array order, but PhysicalNumber does not: the network
            // port is physical 4 with driver 2, and the internal port is physical 3 with driver 3.
            // Only the two serial ports carry numeric BoardPort text ("2" and "3"). Every port
            // allows 32 downstream devices.
            CommunicationPortDefinition[] result = new CommunicationPortDefinition[4] {
                new CommunicationPortDefinition()
                {
                    CommonName = "SSC-AX Port 2",
                    PhysicalNumber = 1,
                    DriverNumber = 0,
                    BoardPort = System.Convert.ToString( 2 ),
                    IsInternal = false,
                    IsNetwork = false,
                    NumberOfDownstreamDevices = 32
                },

                new CommunicationPortDefinition()
                {
                    CommonName = "SSC-AX Port 3",
                    PhysicalNumber = 2,
                    DriverNumber = 1,
                    BoardPort = System.Convert.ToString( 3 ),
                    IsInternal = false,
                    IsNetwork = false,
                    NumberOfDownstreamDevices = 32
                },

                new CommunicationPortDefinition()       // NW
                {
                    CommonName = "SSC-AX Virtual Port (Network)",
                    PhysicalNumber = 4,
                    DriverNumber = 2,
                    BoardPort = "N/A",
                    IsInternal = false,
                    IsNetwork = true,
                    NumberOfDownstreamDevices = 32
                },

                new CommunicationPortDefinition()       // INTERNAL
                {
                    CommonName = "SSC-AX Internal Port",
                    PhysicalNumber = 3,
                    DriverNumber = 3,
                    BoardPort = "Internal",
                    IsInternal = true,
                    IsNetwork = false,
                    NumberOfDownstreamDevices = 32
                }
            };

            // A new array is built per call, so a caller changing it does not affect later calls.
            return result;
        }

        #endregion

        #region MaxPeripheral by Type

        /// <summary>
        /// The checks run in order and the first match wins, and IsAssignableFrom also matches
        /// subclasses. A class derived from DorveviaReader gets 64, and a null type matches none of
        /// the checks.
        /// </summary>
        public override int GetMaxPeripheral( Type type )
        {
            if( typeof( DorveviaDownstream ).IsAssignableFrom( type ) )
            {
                return 96;
            }

            if( typeof( DorveviaReader ).IsAssignableFrom( type ) )
            {
                return 64;
            }

            if( typeof( DorveviaInput ).IsAssignableFrom( type ) )
            {
                return 2048;
            }

            if( typeof( DorveviaOutput ).IsAssignableFrom( type ) )
            {
                return 2048;
            }

            // Any other type is allowed no instances.
            return 0;
        }

        #endregion
    }
}
