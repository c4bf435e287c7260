/*
 * Turns controller status replies into device state updates and outgoing events. Each handler
 * finds the matching device by its controller-side number in the shared Inputs, Readers or
 * Downstreams collections, or the ActiveSchedules array. It mutates that device's status object in
 * place, pushes the result through MessagePump.WebClient, and then publishes a dorvevia event
 * tagged with InFolder and linked to ControllerModel. Most web client failures are swallowed so
 * that the local state change and the published event still happen. Package replies instead add or
 * remove entries on the controller record.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Lanmerel.Keep.Dorvevia.Actions;
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.WebApi.Wrapper;
using Newtonsoft.Json.Linq;
using Polly;
using Serilog;
using Serilog.Events;

namespace Lanmerel.Keep.Dorvevia
{
    using Messages;
    using System.Linq;

    public partial class StateMachine
    {
        /// <summary>
        /// Walks a block of consecutive inputs; entry i of Statuses belongs to controller index
        /// First + i, so with First 10 the third status (i = 2) updates the input whose
        /// ControllerIndex is 12.
        /// </summary>
        public async Task MonitorPointStatusEvent(MonitorPointStatus message)
        {
            // Only an empty Statuses array is guarded here; the loop bound comes from Count, not
            // from the array length.
            if (message.Statuses.Length > 0)
            {
                for (var i = 0; i < message.Count; i++)
                {
                    var currentIndex = message.First + i;
                    var status = message.Statuses[i];
                    // SingleOrDefault throws if two inputs share an index. Statuses for indexes
                    // with no configured input are skipped without any event.
                    var input =
                        Inputs.SingleOrDefault(x => x.ControllerIndex == currentIndex);
                    if (input != null)
                    {
                        // Guarantees an InputStatusItem before the casts below, replacing any
                        // status of another type.
                        if (input.Status == null || !(input.Status is InputStatusItem))
                        {
                            input.Status = new InputStatusItem();
                        }

                        // The exact values 128 and 8 are checked before the low-bit mask. For
                        // example, 8 & 7 is 0 and would otherwise read as a healthy, inactive
                        // input.
                        if (status == 128)
                        {
                            ((InputStatusItem)input.Status).IsFaulted = true;
                            ((InputStatusItem)input.Status).FaultMessage = "Not Attached";
                        }
                        else
                        if (status == 8)
                        {
                            ((InputStatusItem)input.Status).IsFaulted = true;
                            ((InputStatusItem)input.Status).FaultMessage = "Offline";
                        }
                        else
                        {
                            // Only the low three bits decide the remaining cases. Status 9 gives
                            // 1, which means activated and not faulted. Status 130 gives 2, which
                            // falls to the fault branch with text from DataHelpers.GetDoorStatus.
                            var resultOfMask = status & 0x07;
                            // Only mask values 0 and 1 clear the fault; every other value from 2
                            // to 7 is reported as a fault.
                            if (resultOfMask == 0)
                            {
                                ((InputStatusItem)input.Status).IsFaulted = false;
                                ((InputStatusItem)input.Status).FaultMessage = string.Empty;
                                ((InputStatusItem)input.Status).IsActivated = false;
                            }
                            else
                            if (resultOfMask == 1)
                            {
                                ((InputStatusItem)input.Status).IsFaulted = false;
                                ((InputStatusItem)input.Status).FaultMessage = string.Empty;
                                ((InputStatusItem)input.Status).IsActivated = true;
                            }
                            else
                            {
                                ((InputStatusItem)input.Status).IsFaulted = true;
                                ((InputStatusItem)input.Status).FaultMessage = DataHelpers.GetDoorStatus(status)[0]; 
                            }
                        }

                        // A failed web update is ignored so the hardwareStatus event below is
                        // still published with the locally updated status.
                        try
                        {
                            await MessagePump.WebClient.UpdatePeripheralStatusAsync(input, input.Status);
                        }
                        catch (Exception)
                        {
                        }

                        // Published once per matched input, so one reply can produce up to Count
                        // events.
                        MessagePump.Publish(new EventParams
                        {
                            Instance = InFolder,
                            AppKey = "DorveviaService",
                            OccuredOn = DateTime.UtcNow,
                            Moniker = new MonikerItem
                            {
                                Namespace = "DorveviaServiceEvents",
                                Nickname = "dorvevia:hardwareStatus"
                            },
                            Data = new
                            {
                                DeviceType = "Input",
                                DeviceName = input.CommonName,
                                Status = input.Status,
                                DeviceKey = input.Key
                            },
                            LinkedObjects = new[]
                            {
                                input.AsObjectLink("Input"),
                                ControllerModel.AsObjectLink("Controller"),
                            }
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Relays an OSDP passthrough reply as an event for the reader whose ControllerIndex equals
        /// the message's AcrNumber; no event is published when no reader matches.
        /// </summary>
        public void OsdpPassthroughReply(OsdpPassthroughMessage message)
        {
            var reader = Readers.SingleOrDefault(x => x.ControllerIndex == message.AcrNumber);

            if (reader != null)
            {
                // Response is sent as its string form; Data, MessageType and SequenceNumber are
                // copied through unchanged.
                MessagePump.Publish(new EventParams
                {
                    Instance = InFolder,
                    AppKey = "DorveviaService",
                    OccuredOn = DateTime.UtcNow,
                    Moniker = new MonikerItem
                    {
                        Namespace = "DorveviaServiceEvents",
                        Nickname = "dorvevia:osdpPassthrough"
                    },
                    Data = new
                    {
                        ReaderName = reader.CommonName,
                        Data = message.Data,
                        MessageType = message.MessageType,
                        SequenceNumber = message.SequenceNumber,
                        Response = message.Response.ToString()
                    },
                    LinkedObjects = new[]
                            {
                                ControllerModel.AsObjectLink("Controller"),
                                reader.AsObjectLink("Reader"),
                            }
                });
            }
        }

        /// <summary>
        /// Keeps the controller's installed package list in step with package reports. An
        /// InstallationDate of 0 means removal; any other value is an install time. Only Ep4502Info
        /// and Lp4502Info controllers are handled, and any other model type is logged but otherwise
        /// ignored.
        /// </summary>
        public async Task PackageInfoEvent(PackageInfoMessage message)
        {
            Log.Information("{LoggingName} Package: {package}", LoggingName, message);
            if (message.InstallationDate == 0) // Just removed package
            {
                switch (ControllerModel)
                {
                    case Ep4502Info model:
                    {
                        // Returns from the whole method, not just the switch, when the model has
                        // no package list to remove from.
                        if (model.InstalledPackages == null) return;
                        // The remote removal is requested only for a package the model currently
                        // lists; the package name must match exactly.
                        if (model.InstalledPackages.Any(x => x.PackageName == message.PackageName))
                            try
                            {
                                // Errors from the removal are swallowed, so the model's list may
                                // stay out of step with the controller until a later report.
                                await MessagePump.WebClient.RemoveControllerPackage(model, message.PackageName);
                            }
                            catch
                            {
                            }

                        break;
                    }
                    case Lp4502Info model:
                    {
                        if (model.InstalledPackages == null) return;
                        if (model.InstalledPackages.Any(x => x.PackageName == message.PackageName))
                            try
                            {
                                await MessagePump.WebClient.RemoveControllerPackage(model, message.PackageName);
                            }
                            catch
                            {
                            }

                        break;
                    }
                }
            }
            else
            {
                // Converted once so the comparison below and the stored package use the same UTC
                // value.
                var installedDate = DataHelpers.ConvertSCPTimeToDateTimeUTC(message.InstallationDate);
                switch (ControllerModel)
                {
                    case Ep4502Info model:
                    {
                        // The null-conditional lets a model with no package list fall into the
                        // "not yet recorded" case.
                        var installedPackages = model.InstalledPackages?.FirstOrDefault(x => x.PackageName == message.PackageName);
                        // Writes only when the package is new or its version or install time
                        // changed, so repeated identical reports cause no web calls.
                        if (installedPackages == null || installedPackages.PackageVersion != message.Version ||
                            installedPackages.InstalledOn != installedDate)
                            try
                            {
                                await MessagePump.WebClient.SetControllerPackage(model, new ControllerPackage()
                                {
                                    InstalledOn = installedDate,
                                    PackageName = message.PackageName,
                                    PackageVersion = message.Version
                                });
                            }
                            catch
                            {
                            }

                        break;
                    }
                    case Lp4502Info model:
                    {
                        // Same matching as the Ep4502Info branch, applied to the Lp4502Info model.
                        var installedPackages = model.InstalledPackages?.FirstOrDefault(x => x.PackageName == message.PackageName);
                        if (installedPackages == null || installedPackages.PackageVersion != message.Version ||
                            installedPackages.InstalledOn != installedDate)
                            try
                            {
                                await MessagePump.WebClient.SetControllerPackage(model, new ControllerPackage()
                                {
                                    InstalledOn = installedDate,
                                    PackageName = message.PackageName,
                                    PackageVersion = message.Version
                                });
                            }
                            catch
                            {
                            }

                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Maps a downstream status reply, matched by SioNumber, onto the downstream's status. It
        /// then saves that status remotely and publishes a hardwareStatus event.
        /// </summary>
        public async Task SioStatusEvent(SIOStatus message)
        {
            var downstream = Downstreams.SingleOrDefault(x => x.SioNumber == message.SioNumber);
            if (downstream != null)
            {
                var relatedObjects = new ObjectLinkItem[]
                {
                    ControllerModel.AsObjectLink("Controller"),
                    downstream.AsObjectLink("Downstream")
                };

                // Creates the status lazily so a downstream seen for the first time can still be
                // updated.
                if (downstream.Status == null)
                {
                    downstream.Status = new DownstreamStatusItem();
                }

                // Status strings are compared exactly. "Online" sets connection, tamper and power
                // fields. "Downloading Firmware" counts as online. Any other text marks the
                // downstream offline.
                if (message.Status == "Online")
                {
                    downstream.Status.IsOnline = true;
                    // Model 16 is reported as running in its loader; any other model clears the
                    // message.
                    downstream.Status.CommunicationMessage = (message.Model == 16) ? @"Running in loader" : string.Empty;

                    // Only set if different
                    if (downstream.Version != message.VersionNumber && !string.IsNullOrWhiteSpace(message.VersionNumber) &&
                        !message.VersionNumber.StartsWith("0.0.0"))
                    {
                        // The local Version is set before the remote call. This call sits outside
                        // any try, so an exception from it ends the method before the status
                        // update and the event.
                        downstream.Version = message.VersionNumber;
                        await MessagePump.WebClient.SetVersionForDownstreamAsync(downstream, message.VersionNumber);
                    }

                    // Any tamper text other than "Secure" counts as tampered. Power is treated the
                    // opposite way: only "Secure" counts as powered.
                    downstream.Status.IsTampered = message.TamperStatus != @"Secure";
                    downstream.Status.IsPowered = message.PowerStatus == @"Secure";
                }
                else if (message.Status != @"Downloading Firmware")
                {
                    downstream.Status.IsOnline = false;
                    // Offline texts not listed here leave the previous CommunicationMessage in
                    // place, while IsOnline still becomes false.
                    switch (message.Status)
                    {
                        case @"Communication Disabled":
                            downstream.Status.CommunicationMessage = @"Result of Host Command";
                            break;
                        case @"Offline: Timeout":
                            downstream.Status.CommunicationMessage = @"Timeout";
                            break;
                        case @"Offline: Invalid Identification":
                            downstream.Status.CommunicationMessage = @"Downstream type does not match";
                            break;
                        case @"Offline: Command Too Long":
                            downstream.Status.CommunicationMessage = @"Command too long";
                            break;
                    }
                }
                else
                {
                    downstream.Status.IsOnline = true;
                    downstream.Status.CommunicationMessage = @"Downloading Firmware";
                }

                try
                {
                    // Failures are ignored so the event is still published.
                    await MessagePump.WebClient.UpdateDownstreamStatusAsync(downstream, downstream.Status);
                }
                catch (Exception)
                {
                }

                MessagePump.Publish(new EventParams
                {
                    Instance = InFolder,
                    AppKey = "DorveviaService",
                    OccuredOn = DateTime.UtcNow,
                    Moniker = new MonikerItem
                    {
                        Namespace = "DorveviaServiceEvents",
                        Nickname = "dorvevia:hardwareStatus"
                    },
                    Data = new
                    {
                        DeviceType = "Downstream",
                        DeviceName = downstream.CommonName,
                        Status = downstream.Status,
                        DeviceKey = downstream.Key
                    },
                    LinkedObjects = relatedObjects.Any() ? relatedObjects.ToArray() : null
                });
            }
        }

        /// <summary>
        /// Records which schedules are active from a block of statuses, using only bit 0 of each
        /// value, starting at slot First.
        /// </summary>
        public void TimeZoneStatusEvent(TimezoneConfig message)
        {
            if (message.Statuses.Length > 0)
            {
                for (var i = 0; i < message.Count; i++)
                {
                    var currentIndex = message.First + i;
                    var status = message.Statuses[i];

                    // Stops at the end of ActiveSchedules, dropping the rest. With First 5, Count
                    // 3 and an array of length 7, slots 5 and 6 are set and the third status is
                    // ignored.
                    if (currentIndex >= ActiveSchedules.Length) break;

                    ActiveSchedules[currentIndex] = (status & 1) != 0;
                }
            }
        }
    }
}
