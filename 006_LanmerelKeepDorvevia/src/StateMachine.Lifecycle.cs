using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Dorvevia.ScpdNet.Wrapper;
using Lanmerel.Keep.Dorvevia.Events;
using Lanmerel.Keep.Dorvevia.Messages;
using Lanmerel.Keep.WebApi.Model;
using Serilog;

namespace Lanmerel.Keep.Dorvevia
{
    /// <summary>
    /// The machine's start, message loop and stop, and the plain controller commands the other
    /// pieces call.
    /// </summary>
    public partial class StateMachine
    {
        /// <summary>
        /// Hands each queued controller message to the handler for its type, in arrival order,
        /// until the machine is cancelled.
        /// </summary>
        private async Task ProcessIncomingMessages()
        {
            while (await IncomingMessages.Reader.WaitToReadAsync(Token))
            {
                if (!IncomingMessages.Reader.TryRead(out var message)) continue;
                try
                {
                    switch (message)
                    {
                        case CommunicationStatus m: await CommStatusChanged(m); break;
                        case IDReport m: await ControllerIdentified(m); break;
                        case CommandDeliveryStatus m: await CommandStatusReceived(m); break;
                        case NegativeAcknowledgement m: LogNegativeAcknowledgment(m); break;
                        case Messages.TransactionLogEvent m: await TransactionLogEvent(m); break;
                        case Messages.TransactionLogStatus m: TransactionLogStatus(m); break;
                        case MonitorPointStatus m: await MonitorPointStatusEvent(m); break;
                        case ControlPointStatus m: await ControlPointStatusEvent(m); break;
                        case AccessControlReaderStatus m: await AccessControlReaderStatusEvent(m); break;
                        case SIOStatus m: await SioStatusEvent(m); break;
                        case TimezoneConfig m: TimeZoneStatusEvent(m); break;
                        case PackageInfoMessage m: await PackageInfoEvent(m); break;
                        case OsdpPassthroughMessage m: OsdpPassthroughReply(m); break;
                    }
                }
                catch (Exception e)
                {
                    Log.Error(e, "{instance}/{macAddress} Error processing {messageType}", AssignedToClient?.CommonName, MacAddress, message.GetType().Name);
                }
            }
        }

        /// <summary>
        /// Starts following server changes (past events first) and operator commands.
        /// </summary>
        private void StartListeners()
        {
            PrivateTasks.Add(Task.Run(ReadChangesQueueAsync));
            StartCommandListner();
        }

        /// <summary>
        /// Gives back the MaximumActiveConnectionsSemaphore slot that the pump took for this
        /// machine's ID report, once: where the connection is refused or when it ends.
        /// </summary>
        private void GiveBackActiveSlot()
        {
            if (!AcquiredActiveSlot) return;
            AcquiredActiveSlot = false;
            MessagePump.MaximumActiveConnectionsSemaphore.Release();
        }

        /// <summary>
        /// Stops the machine: no more feeds, commands or messages; its tasks end on the token.
        /// </summary>
        public async Task Shutdown()
        {
            lock (mutex)
            {
                IsDisconnected = true;
                MessagePump.ChangesReceivedEvent -= AddToChangesQueue;
                MessagePump.CommandsReceivedEvent -= AddToListenerQueue;
                // A connection that ends gives back the active slot it still holds.
                GiveBackActiveSlot();
            }
            TokenSource.Cancel();
            await WaitOnAllPrivateTasks();
            CancelationTokenRegistration.Dispose();
        }

        /// <summary>
        /// Waits for the machine's own tasks; their failures and cancellations are only logged.
        /// </summary>
        public async Task WaitOnAllPrivateTasks()
        {
            try
            {
                await Task.WhenAll(PrivateTasks.ToArray());
            }
            catch (Exception e) when (!(e is OperationCanceledException))
            {
                Log.Warning(e, "{instance}/{macAddress} A task ended with an error", AssignedToClient?.CommonName, MacAddress);
            }
            catch (OperationCanceledException)
            {
            }
        }

        /// <summary>
        /// Sets the controller's clock (hourly from MessagePump.SyncTime).
        /// </summary>
        public async Task<bool> SyncTime()
        {
            if (IsDisconnected || ControllerModel == null) return false;
            return await SetTime302(false);
        }

        #region 301 - Reset/Reboot

        public async Task<bool> RebootBoard301()
        {
            return await EnqueueCommand(new CommandEntry
            {
                Command = 301,
                CommandData = new CC_RESET { scp_number = (short)ScpId },
                EventModel = new CommandEventModel("Reboot Controller")
            });
        }

        #endregion

        #region 302 - Time Set

        /// <summary>
        /// Sends the current UTC time (seconds since 1970); withEvent reports the command.
        /// </summary>
        public async Task<bool> SetTime302(bool withEvent)
        {
            return await EnqueueCommand(new CommandEntry
            {
                Command = 302,
                CommandData = new CC_TIME { scp_number = (short)ScpId, custom_time = (int)DateTimeOffset.UtcNow.ToUnixTimeSeconds() },
                EventModel = withEvent ? new CommandEventModel("Set Controller Time") : null
            });
        }

        #endregion

        #region 214 - Demand Poll Mode

        public async Task<bool> SetDemandPollMode214(int mode, bool isForDb = false)
        {
            return await EnqueueCommand(new CommandEntry
            {
                Command = 214,
                CommandData = new CC_POLLMODE { nScpId = (short)ScpId, nMode = (short)mode },
                IsForDatabasePreparation = isForDb
            });
        }

        #endregion

        #region 401 - Controller ID Request

        public async Task<bool> SCPIdRequest401()
        {
            return await EnqueueCommand(new CommandEntry
            {
                Command = 401,
                CommandData = new CC_IDREQUEST { scp_number = (short)ScpId }
            });
        }

        #endregion

        #region 1854 - Package Information

        public async Task<bool> ReadPackageInfo1854(string packageName)
        {
            return await EnqueueCommand(new CommandEntry
            {
                Command = 1854,
                CommandData = new CC_PKG_INFO { nScpID = (short)ScpId, pkgName = FillArray((packageName ?? string.Empty).ToCharArray(), 32) }
            });
        }

        #endregion

        #region 311 - Momentary Unlock

        public async Task<bool> MomentaryUnlock311(DorveviaReaderInfo reader, int floor = 0)
        {
            return await EnqueueCommand(new CommandEntry
            {
                Command = 311,
                CommandData = new CC_UNLOCK { scp_number = (short)ScpId, acr_number = (short)reader.ControllerIndex, floor_number = floor },
                EventModel = floor > 0 ? new ElevatorMomentarilyUnlockEvent { Reader = reader.CommonName, Floor = floor } : new MomentarilyUnlockEvent { Reader = reader.CommonName },
                LinkedItems = new[] { reader.AsObjectLink("Reader") }
            });
        }

        #endregion

        #region 312 - Procedure Control

        /// <summary>
        /// start true runs the procedure, false cancels it.
        /// </summary>
        public async Task<bool> ProcedureControl312(int procedureIndex, bool start)
        {
            var procedure = Procedures?.SingleOrDefault(x => x.ControllerIndex == procedureIndex)?.CommonName;
            return await EnqueueCommand(new CommandEntry
            {
                Command = 312,
                CommandData = new CC_PROCEDURE { scp_number = (short)ScpId, proc_number = (short)procedureIndex, command = start ? (int)prc_cmnd.prcSTART : (int)prc_cmnd.prcCANCEL },
                EventModel = start ? new ActivateProcedureEvent { Procedure = procedure } : new CanceleProcedureEvent { Procedure = procedure }
            });
        }

        #endregion

        #region 339 - Host Simulated Key Press

        /// <summary>
        /// Sends keys to a reader's keypad as if they were pressed there.
        /// </summary>
        public async Task<bool> HostSimulatedKeyPress339(string keys, DorveviaReaderInfo reader)
        {
            return await EnqueueCommand(new CommandEntry
            {
                Command = 339,
                CommandData = new CC_KEYS_SIM { nScp = (short)ScpId, nAcr = (short)reader.ControllerIndex, nKeys = (short)Math.Min(keys.Length, 32), keys = FillArray(keys.ToCharArray(), 32) },
                EventModel = new SimualteKeyPressEvent { Reader = reader.CommonName, Keys = keys },
                LinkedItems = new[] { reader.AsObjectLink("Reader") }
            });
        }

        #endregion

        #region 110 - Input Point

        /// <summary>
        /// Configures an input point (kind is "dc", "rex" or "aux", as the reader uses it).
        /// </summary>
        public async Task<bool> Inputs110(DorveviaInputInfo input, string kind, DateTime? lastUpdatedOn = null, bool isForDb = false)
        {
            if (input == null)
                return false;

            return await EnqueueCommand(new CommandEntry
            {
                Command = 110,
                CommandData = new CC_IP
                {
                    scp_number = (short)ScpId,
                    sio_number = (short)input.SioNumber,
                    input = (short)input.SioIndex,
                    icvt_num = (short)input.Behaviour,
                    debounce = (short)input.Debounce,
                    hold_time = (short)(input.HoldTime ?? 0)
                },
                EventModel = new InputPointEvent { Input = input.CommonName },
                LinkedItems = new[] { input.AsObjectLink("Input") },
                LastUpdatedOn = lastUpdatedOn,
                IsForDatabasePreparation = isForDb
            });
        }

        #endregion

        /// <summary>
        /// Marks a disabled controller that tried to connect (metadata "Disabled" on the controller).
        /// </summary>
        private async Task SetDisabledMetaDataAsync()
        {
            try
            {
                await MessagePump.WebClient.SetMetadataAsync(ControllerModel, "Disabled", new { IsDisabled = true, MacAddress, LastConnectionAttempt = DateTime.UtcNow });
            }
            catch (Exception e)
            {
                Log.Warning(e, "{macAddress} Could not mark the controller as disabled", MacAddress);
            }
        }

        /// <summary>
        /// Clears the "Disabled" mark once the controller is accepted again.
        /// </summary>
        private async Task RemoveDisabledMetaDataAsync()
        {
            try
            {
                if (ControllerModel?.Metadata?.Any(x => x.Application == "Disabled") == true)
                    await MessagePump.WebClient.RemoveMetadataAsync(ControllerModel, "Disabled");
            }
            catch (Exception e)
            {
                Log.Warning(e, "{macAddress} Could not clear the controller's disabled mark", MacAddress);
            }
        }

        #region 501 - Elevator Access Level Specification (moved from StateMachine.OtherVersion.cs, where it was SetElevatorAccessLevelConfiguration)

        /// <summary>
        /// Configures the global card options for limiting access
        /// </summary>
        /// <param name="lastUpdatedOn"></param>
        /// <param name="isForDb"></param>
        public async Task<bool> ElevatorAccessLevelSpec501(DateTime? lastUpdatedOn = null, bool isForDb = false)
        {
            var addUpdateAccessLevel = new CC_ELALVLSPC
            {
                lastModified = 0x00000000,
                scp_number = (short)ScpId,
                max_elalvl = (short)(InstanceSettings?.MaxElevatorAccessLevels ?? 128),
                max_floors = (short)(InstanceSettings?.MaxElevatorFloors ?? 128),
            };

            var dds = (ControllerModel as Ep4502Info)?.DestinationDispatchSettings ?? (ControllerModel as Lp4502Info)?.DestinationDispatchSettings;
            if (dds != null)
            {
                if (dds is OtisDestinationDispatchSettings otisDds)
                {
                    addUpdateAccessLevel.floor_flags = (short)(otisDds.HasFrontAndRearFloors ? 0x0001 : 0x0000);
                    // A negative floor offset is sent as 0.
                    addUpdateAccessLevel.floor_offset = (short)(otisDds.FloorOffset < 0 ? 0 : otisDds.FloorOffset);
                }
                else if (dds is ThyssenKruppDestinationDispatchSettings tkDds)
                {
                    addUpdateAccessLevel.floor_flags = (short)(tkDds.HasFrontAndRearFloors ? 0x0001 : 0x0000);
                }
                else if (dds is KoneDestinationDispatchSettings koneDds)
                {
                    addUpdateAccessLevel.floor_flags = (short)(koneDds.HasFrontAndRearFloors ? 0x0001 : 0x0000);
                    // The cabin access count is capped at 32000 so it fits a short.
                    addUpdateAccessLevel.max_cab_access = (short)(koneDds.MaxElevatorCabinAccessConfigurations > 32000 ? 32000 : koneDds.MaxElevatorCabinAccessConfigurations);
                }
            }

            return await EnqueueCommand(new CommandEntry { Command = 501, CommandData = addUpdateAccessLevel, LastUpdatedOn = lastUpdatedOn, IsForDatabasePreparation = isForDb });
        }

        #endregion

        #region 206 - File Download (controller firmware and add-on packages)

        /// <summary>
        /// Sends the controller's own firmware image, DorveviaFirmware/&lt;model&gt;.crc beside the
        /// program (the model is the runtime type name without "Info"). False when the file is missing.
        /// </summary>
        public async Task<bool> SCPFirmwareDownload206()
        {
            if (ControllerModel == null) return false;
            return await FileDownload206(ControllerModel.GetType().Name.Replace("Info", "") + ".crc", 1, "Update Controller Firmware");
        }

        /// <summary>
        /// Sends an add-on package file (install) or its removal file.
        /// </summary>
        public async Task<bool> ScpDownloadPackage206(string packageName, bool install)
        {
            return await FileDownload206(packageName, 2, install ? "Install or Update Add-on Package" : "Remove Add-on Package");
        }

        private async Task<bool> FileDownload206(string fileName, short fileType, string commandName)
        {
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DorveviaFirmware", fileName);
            if (!File.Exists(path))
            {
                Log.Warning("{instance}/{macAddress} {file} not found, {command} not sent", AssignedToClient?.CommonName, MacAddress, path, commandName);
                return false;
            }

            return await EnqueueCommand(new CommandEntry
            {
                Command = 206,
                CommandData = new CC_FILETRANSFER { scp_number = (short)ScpId, file_type = fileType, file_name = StringToCharArray(path, 200) },
                EventModel = new CommandEventModel(commandName)
            });
        }

        #endregion

        #region 329 - Host Response

        /// <summary>
        /// Answers a reader that waits on the host for an access decision.
        /// </summary>
        private static async Task<bool> SendHostResponse329(StateMachine stateMachine, DorveviaReaderInfo reader, bool grant, long credentialNumber = -1)
        {
            return await stateMachine.EnqueueCommand(new CommandEntry
            {
                Command = 329,
                CommandData = new CC_HOSTRESPONSE
                {
                    scp_number = (short)stateMachine.ScpId,
                    acr_number = (short)reader.ControllerIndex,
                    grant = (short)(grant ? 1 : 0),
                    cardholder_id = credentialNumber
                },
                EventModel = new HostResponseEvent { Reader = reader.CommonName, EncodedCardNumber = credentialNumber, GrantedAccess = grant },
                LinkedItems = new[] { reader.AsObjectLink("Reader") }
            });
        }

        #endregion

        #region 337 - OSDP Passthrough

        /// <summary>
        /// Sends an OSDP message (hex Data) to an OSDP reader; the answer comes back as an
        /// OsdpPassthroughMessage.
        /// </summary>
        public async Task<bool> OsdpPassthrough337(DorveviaReaderInfo reader, Models.OsdpPassthroughCommand command)
        {
            var bytes = DataHelpers.StringToByteArrayFastest(command.Data ?? string.Empty);
            var data = new byte[128];
            Array.Copy(bytes, data, Math.Min(bytes.Length, data.Length));
            return await EnqueueCommand(new CommandEntry
            {
                Command = 337,
                CommandData = new CC_OSDP_PASSTHROUGH
                {
                    nScpID = (short)ScpId,
                    acr_number = (short)reader.ControllerIndex,
                    sequence_num = (short)command.SequenceNumber,
                    msg_type = (short)command.MessageType,
                    data_len = (short)Math.Min(bytes.Length, data.Length),
                    data = data
                },
                EventModel = new OsdpPassthroughCommandEvent { Reader = reader.CommonName, Data = command.Data },
                LinkedItems = new[] { reader.AsObjectLink("Reader") }
            });
        }

        #endregion
    }
}
