/*
 * Builds controller-level configuration commands and queues them through EnqueueCommand. One is a
 * BACnet login record (command 2250) read from whichever of two controller models is in use, and
 * the other is an SIO network record (command 128) filled according to the concrete downstream
 * device type. Both methods return the queue result, but each has early exits that return without
 * queuing anything.
 */
namespace Lanmerel.Keep.Dorvevia
{
    using System;
    using System.Threading.Tasks;

    using Lanmerel.Keep.WebApi.Model;
    using Lanmerel.Keep.WebApi.Wrapper;

    using global::Dorvevia.ScpdNet.Wrapper;

    /// <summary>
    /// Defines the StateMachine.Scp and related members.
    /// The code in this file specifically concerns managing the SCP Controller on a DorveviaController.
    /// For example, BACNet login is configured on the SCP Controller.
    /// </summary>
    public partial class StateMachine
    {
        internal async Task<bool> WebServicesLogin2250Bacnet(DateTime? lastUpdatedOn, bool isForDb)
        {
            // ControllerModel is tested as both supported controller types. Every field below
            // prefers the Ax_SscInfo value and falls back to the Ep4502Info one, so for any other
            // model both casts are null and the method returns false.
            var controller2000 = this.ControllerModel as Ax_SscInfo;
            var controller4502 = this.ControllerModel as Ep4502Info;
            if (!(controller2000?.EnableBacnet ?? controller4502?.EnableBacnet ?? false))
            {
                return false;
            }

            // The forwarding address, or an empty string when neither model has one, is passed to
            // FillArray with length 16 before going into the login record.
            var fdAddress = FillArray((controller2000?.FdAddress ?? controller4502?.FdAddress ?? "").ToCharArray(), 16);

            // The header carries the SCP id with login number 0 and login type 3. If neither model
            // yields a value, device instance and port fall back to -1 and the lifetime falls back
            // to 0.
            var login = new CC_SCP_LOGIN
            {
                hdr = new CC_SCP_LOGIN_HDR
                {
                    nScpId = (short)ScpId,
                    nLoginNumber = 0,
                    nLoginType = 3
                },
                sBACnet = new CC_SCP_LOGIN_BACNET
                {
                    iDevInstance = controller2000?.DeviceInstance ?? controller4502?.DeviceInstance ?? -1,
                    wBACnetPort = (short)(controller2000?.BacnetPort ?? controller4502?.BacnetPort ?? -1),
                    cFDBBMDAddress = fdAddress,
                    wFDLifetime = (short)(controller2000?.FdLifeTime ?? controller4502?.FdLifeTime ?? 0)
                }
            };

            return await EnqueueCommand(new CommandEntry
            {
                Command = 2250,
                CommandData = login,
                LastUpdatedOn = lastUpdatedOn,
                IsForDatabasePreparation = isForDb
            });
        }

        private async Task<bool> SIONetworkConfiguration128(DorveviaDownstreamInfo interf, DateTime? lastUpdatedOn = null, bool isForDb = false)
        {
            // A null device returns false and queues nothing.
            if (interf == null)
            {
                return false;
            }

            var commandDataNetInfo = new CC_SIO_NETWORK
            {
                nScpId = (short)ScpId,
                sio_number = (short)interf.SioNumber,
            };

            var equipment = interf as Mr51EInfo;
            if (equipment != null)
            {
                // Mr51E devices keep their configured addressing mode, and IP and MAC are copied
                // only when not blank.
                commandDataNetInfo.nMode = (short)equipment.AddressingMode;
                if (!string.IsNullOrWhiteSpace(equipment.IpAddress))
                {
                    FillExistingArrayFromString(equipment.IpAddress, commandDataNetInfo.cIpAddr);
                }

                if (!string.IsNullOrWhiteSpace(equipment.MacAddress))
                {
                    FillExistingArrayFromString(equipment.MacAddress, commandDataNetInfo.cMacAddr);
                }

                // A hostname is written only in DHCP mode when no MAC is given. A MAC of only
                // spaces is not copied above but still counts as present here, so the hostname is
                // skipped.
                if (equipment.AddressingMode == AddressingModes.SccCc_SioNetAddrModeDHCP && string.IsNullOrEmpty(equipment.MacAddress) && !string.IsNullOrEmpty(equipment.HostName))
                {
                    FillExistingArrayFromString(equipment.HostName, commandDataNetInfo.cHostname);
                }
            }
            else if (interf is Ac_1PInfo)
            {
                // Ac_1P, Ac_1, FnNl4 and Kone devices are all sent with mode 2, and their single
                // address is copied without a blank check; Kone also sends its port, cast to
                // short.
                commandDataNetInfo.nMode = 2;
                FillExistingArrayFromString(((Ac_1PInfo)interf).MacAddress, commandDataNetInfo.cMacAddr);
            }
            else if (interf is Ac_1Info)
            {
                commandDataNetInfo.nMode = 2;
                FillExistingArrayFromString(((Ac_1Info)interf).MacAddress, commandDataNetInfo.cMacAddr);
            }
            else if (interf is FnNl4Info)
            {
                commandDataNetInfo.nMode = 2;
                FillExistingArrayFromString(((FnNl4Info)interf).IpAddress, commandDataNetInfo.cIpAddr);
            }
            else if (interf is KoneInfo)
            {
                commandDataNetInfo.nMode = 2;
                FillExistingArrayFromString(((KoneInfo)interf).IpAddress, commandDataNetInfo.cIpAddr);
                commandDataNetInfo.iPort = (short)((KoneInfo)interf).Port;
            }
            else if (interf is Rim2EInfo)
            {
                var rim = (Rim2EInfo)interf;
                // Rim2E devices set to the Default mode are sent as DHCP, and the hostname rule
                // below treats Default the same as DHCP.
                commandDataNetInfo.nMode = (short)(rim.AddressingMode == AddressingModes.Default ? AddressingModes.SccCc_SioNetAddrModeDHCP : rim.AddressingMode);
                if (!string.IsNullOrWhiteSpace(rim.IpAddress))
                {
                    FillExistingArrayFromString(rim.IpAddress, commandDataNetInfo.cIpAddr);
                }

                if (!string.IsNullOrWhiteSpace(rim.MacAddress))
                {
                    FillExistingArrayFromString(rim.MacAddress, commandDataNetInfo.cMacAddr);
                }

                if ((rim.AddressingMode == AddressingModes.SccCc_SioNetAddrModeDHCP || rim.AddressingMode == AddressingModes.Default) && string.IsNullOrEmpty(rim.MacAddress) && !string.IsNullOrEmpty(rim.HostName))
                {
                    FillExistingArrayFromString(rim.HostName, commandDataNetInfo.cHostname);
                }
            }
            else
            {
                // Any other downstream type gets no network record: nothing is queued and true is
                // returned, so callers see success.
                return true;
            }

            var queuedSioCommand = await EnqueueCommand(new CommandEntry
            {
                Command = 128,
                CommandData = commandDataNetInfo,
                LastUpdatedOn = lastUpdatedOn,
                IsForDatabasePreparation = isForDb
            });
            return queuedSioCommand;
        }
    }
}
