/*
 * Turns each transaction reported by a controller into published events, resolving the
 * controller-local number in message.Source into a named reader, input, output, downstream module,
 * schedule, area, trigger or procedure from the cached collections. One async method tests the
 * event model's runtime type in a fixed order and fills name fields on the model. It also builds a
 * list of object links that starts with the controller and calls MessagePump.Publish. Many
 * branches also change the cached Status object of the matched hardware, store it through
 * MessagePump.WebClient, and then publish a second "dorvevia:hardwareStatus" message, which keeps
 * memory, storage and listeners in step. Card use-limit changes adjust stored card counters
 * instead of publishing anything.
 */
#region Using Directives

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Lanmerel.Keep.Dorvevia.Events;
using Lanmerel.Keep.AwsClient;
using Lanmerel.Keep.Dorvevia.Messages;
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.WebApi.Wrapper;
using MongoDB.Bson;
using Newtonsoft.Json.Linq;

using Serilog;

#endregion

namespace Lanmerel.Keep.Dorvevia {
  public partial class StateMachine {

    /// <summary>
    /// Routes one controller transaction to the handler for its event type, fills in the names of
    /// the reader, input, output, module, schedule or person it refers to, and publishes the event.
    /// Most handlers also update stored status and publish a "dorvevia:hardwareStatus" message.
    /// Every branch ends the call, so only the first matching type is handled. A subclass is caught
    /// by the first base-type check it matches, so the order of the type tests decides which
    /// handler runs.
    /// </summary>
    public async Task TransactionLogEvent(TransactionLogEvent message) {
      // Drops the transaction with no logging when there is no decoded event model or Initialized
      // is false. Nothing below runs then, so no cached status changes and nothing is published.
      if (message.EventModel == null || !Initialized) {
        return;
      }

      // MessageTime is stamped on the shared model before any branch runs. Every model published
      // below, and every new event copied from it, therefore carries the transaction time
      // converted into the controller's CurrentTimeZone. TimeZoneInfo.ConvertTime takes the source
      // zone from the DateTime's Kind.
      message.EventModel.MessageTime = TimeZoneInfo.ConvertTime(message.TransactionTimeUTC, CurrentTimeZone);
      message.EventModel.Controller = ControllerModel.CommonName;

      // The controller link is the first element and the list is only ever appended to.
      // relatedObjects.Any() is therefore true at every publish in this method, and LinkedObjects
      // is always a non-empty array that starts with the controller. Later links follow in the
      // order each branch adds them, typically the reader or input, then the downstream module,
      // then the person.
      List<ObjectLinkItem> relatedObjects = new List<ObjectLinkItem> { ControllerModel.AsObjectLink("Controller") };
      // Host communication events end here after the link list is built, with no publish and no
      // status change.
      if (message.EventModel is HostComm) {
        return;
      }

      // The access branch names the reader and its downstream module, tries to resolve the
      // cardholder, and then publishes the access event under the transaction's own LookupCode.
      if (message.EventModel is AccessEvent) {
        AccessEvent accessEvent = (AccessEvent)message.EventModel;
        // SingleOrDefault returns null when no reader has a ControllerIndex equal to
        // message.Source. It throws if two readers share that index, and that exception leaves
        // this method uncaught, so controller indexes must be unique within Readers.
        DorveviaReaderInfo reader = Readers.SingleOrDefault(x => x.ControllerIndex == message.Source);

        // Only a known reader lets the access event through. Reader and downstream names are set
        // on the model before the person lookup, so they are present even if that lookup fails.
        if (reader != null) {
          accessEvent.Reader = reader.CommonName;
          relatedObjects.Add(reader.AsObjectLink("Reader"));

          // The downstream module is found through the reader's SioNumber, not through the
          // transaction. A reader whose module is not cached still has its event published, only
          // without a Downstream name or link.
          DorveviaDownstreamInfo sio = Downstreams.SingleOrDefault(x => x.SioNumber == reader.SioNumber);

          if (sio != null) {
            accessEvent.Downstream = sio.CommonName;
            relatedObjects.Add(sio.AsObjectLink("Downstream"));
          }
        }
        else {
          // An access event from an unknown reader index is dropped entirely: no person lookup and
          // no publish.
          return;
        }

        // The person lookup is skipped for invalid-format cards and for an encoded card number of
        // zero, so those events go out with only reader and downstream names. The invalid-format
        // test is by runtime type, so it also covers any subclass.
        if (!(message.EventModel is InvalidCardFormat) && accessEvent.EncodedCardNumber != 0) {
          try {
            // When ScopedInstance is set, it is used instead of AssignedToClient as the scope of
            // the active-card search. The use-limit branch further down searches AssignedToClient
            // only.
            PersonInfo person = await MessagePump.WebClient.GetPersonByActiveCardAsync(ScopedInstance ?? AssignedToClient, accessEvent.EncodedCardNumber);
            // A null person means no active card matched. The event is then published with no
            // Person, DisplayedCardNumber or CardExpiryDate.
            if (person != null) {

              // The person link is appended after the reader and downstream links, so it is the
              // last link on an access event.
              accessEvent.Person = person.CommonName;
              relatedObjects.Add(person.AsObjectLink("Person"));

              // Only an assignment for the same encoded number with an ExpiresOn at or after the
              // event's own UTC time counts, so a delayed transaction still resolves the card that
              // was valid when it happened. Two matching assignments make SingleOrDefault throw.
              // That lands in the general catch below after Person is already filled in.
              CardAssignmentInfo card = person.CardAssignments.SingleOrDefault(x =>
                                                                                   x.EncodedCardNumber == accessEvent.EncodedCardNumber && x.ExpiresOn >= message.EventModel.MessageTimeUTC);

              // Without a matching assignment the displayed number falls back to the encoded
              // number as text, for example 4021 becomes "4021", and CardExpiryDate stays null.
              accessEvent.DisplayedCardNumber = card?.DisplayCardNumber ?? accessEvent.EncodedCardNumber.ToString();
              accessEvent.CardExpiryDate = card?.ExpiresOn;
            }
          }
          catch (FailedOutcomeException e) {
            // this is not a fatal issue
          }
          catch (Exception e) {
            // Errors other than FailedOutcomeException are logged with the whole event model but
            // do not stop the method. The access event is still published below with whatever
            // person data was set before the failure.
            Log.Error(
                e,
                "{instance}/{macAddress} Exception in retrieving Person Card for {@eventModel}",
                AssignedToClient?.CommonName,
                MacAddress,
                message.EventModel);
          }
        }

        // Publishing is the last step of the access branch. It does not depend on whether the
        // person lookup succeeded.
        try {
          // Access events are filed under InFolder with the transaction's LookupCode as nickname.
          // OccuredOn is the raw transaction time, not the converted MessageTime set on the model.
          MessagePump.Publish(new EventParams {
                                                  Instance = InFolder,
                                                  AppKey = "DorveviaService",
                                                  OccuredOn = message.TransactionTimeUTC,
                                                  Moniker = new MonikerItem { Namespace = "DorveviaServiceEvents", Nickname = message.LookupCode },
                                                  Data = accessEvent,
                                                  LinkedObjects = relatedObjects.Any() ? relatedObjects.ToArray() : null
                                              });
        } catch (FailedOutcomeException exception) {
          // A failed publish is only logged. The access branch keeps no hardware status, so
          // nothing else is left half done.
          Log.Error(exception, "{instance}/{macAddress} Failed to publish event", AssignedToClient?.CommonName, MacAddress);
        }

        // The access branch ends here, so an access event is never also handled as any later type.
        return;
      }

      // The door branch decodes the access point alarm bits of the previous and the current
      // status. It publishes a door event only when an alarm, mask or mode changes, and always
      // refreshes the reader's door status.
      if (message.EventModel is DoorEvent) {
        // A door event without an AccessPointStatus value does nothing at all, not even the
        // hardware-status message, and falls through to the return.
        if (message.AccessPointStatus.HasValue) {
          // As in the access branch, the reader is found by ControllerIndex equal to
          // message.Source, and an unknown reader ends the branch.
          DorveviaReaderInfo reader = Readers.SingleOrDefault(x => x.ControllerIndex == message.Source);
          if (reader == null) {
            return;
          }

          // A Status of any other type, or null, is replaced by a fresh ReaderStatusItem, which
          // discards whatever the previous object held. An existing ReaderStatusItem is updated in
          // place, so mode, tamper and REX fields set by other branches survive.
          if (!(reader.Status is ReaderStatusItem)) {
            reader.Status = new ReaderStatusItem();
          }

          ((ReaderStatusItem)reader.Status).DoorForcedOpen = ((DoorEvent)message.EventModel).DoorForcedOpenStatus == "Door is Forced Open";
          ((ReaderStatusItem)reader.Status).DoorHeldOpen = ((DoorEvent)message.EventModel).DoorHeldOpenStatus == "Door is Held Open";
          // The forced-open and held-open flags just set come from exact text matches, so any
          // other wording, or null, sets them false.
          ReaderStatusItem readerStatusItem = (ReaderStatusItem)reader.Status;
          ObjectLinkItem[] objectLinks = reader.ObjectLinks;
          // The contact counts as faulted only when the reader has an object link with relation
          // "Contact" and the contact status text is neither "Activated" nor "Deactivated". A null
          // status text then also counts as faulted. A null ObjectLinks array gives false, because
          // null == true is false.
          readerStatusItem.DoorContactFaulted = objectLinks?.Any(x => x.Relation == "Contact") == true &&
                                                ((DoorEvent)message.EventModel).DoorContactStatus != "Activated" &&
                                                ((DoorEvent)message.EventModel).DoorContactStatus != "Deactivated";
          ((ReaderStatusItem)reader.Status).DoorContactMessage = ((DoorEvent)message.EventModel).DoorContactStatus;

          ((DoorEvent)message.EventModel).Reader = reader.CommonName;
          // The reader link goes in before the downstream link, so door events link the
          // controller, then the reader, then the module.
          relatedObjects.Add(reader.AsObjectLink("Reader"));

          // The module is again found through the reader's SioNumber. A missing module only leaves
          // out its name and link.
          DorveviaDownstreamInfo sio = Downstreams.SingleOrDefault(x => x.SioNumber == reader.SioNumber);
          if (sio != null) {
            ((DoorEvent)message.EventModel).Downstream = sio.CommonName;
            relatedObjects.Add(sio.AsObjectLink("Downstream"));
          }

          // An empty lookupCode means there is nothing to report. Only a change detected below
          // fills it, and the hardware-status message is sent either way.
          string lookupCode = string.Empty;

          // Check the masked states as well
          bool previouslyForcedMasked = ((message.PreviousAccessPointStatus & (int)AccessPointStatusMask.MaskedLockedForcedOpen) == (int)AccessPointStatusMask.MaskedLockedForcedOpen);
          // Each flag test requires every bit of its mask to be set, that is (status & mask) ==
          // mask, so a partial match counts as not set.
          bool previouslyHeldMasked = ((message.PreviousAccessPointStatus & (int)AccessPointStatusMask.MaskedLockedHeldOpen) == (int)AccessPointStatusMask.MaskedLockedHeldOpen);

          // Make sure a masked status isn't also marked as non-masked because other obversation events can send along invalid masked status
          bool previouslyForced = ((message.PreviousAccessPointStatus & (int)AccessPointStatusMask.LockedForcedOpen) == (int)AccessPointStatusMask.LockedForcedOpen && !previouslyForcedMasked);
          // Worked example: if the previous status has both the LockedForcedOpen bits and the
          // MaskedLockedForcedOpen bits, previouslyForcedMasked is true and previouslyForced is
          // false. An alarm that is masked is never also counted as unmasked.
          bool previouslyHeld = ((message.PreviousAccessPointStatus & (int)AccessPointStatusMask.LockedHeldOpen) == (int)AccessPointStatusMask.LockedHeldOpen && !previouslyHeldMasked);

          // Pre-alarm has no masked counterpart, so this flag is a plain bit test on the previous
          // status.
          bool previouslyInPreAlarm = ((message.PreviousAccessPointStatus & (int)AccessPointStatusMask.InPreAlarm) == (int)AccessPointStatusMask.InPreAlarm);

          // Extended held-open mode is likewise a plain bit test. It is only compared in the
          // master control rules below.
          bool previouslyInExtendedHeldOpenMode = ((message.PreviousAccessPointStatus & (int)AccessPointStatusMask.InExtendedHeldOpenMode) == (int)AccessPointStatusMask.InExtendedHeldOpenMode);

          // Check the masked states as well
          bool isForcedMasked = ((message.AccessPointStatus & (int)AccessPointStatusMask.MaskedLockedForcedOpen) == (int)AccessPointStatusMask.MaskedLockedForcedOpen);
          // The same decoding is repeated on the current AccessPointStatus. That value is known to
          // be present here, so each comparison reflects real bits rather than a null, which would
          // compare as false.
          bool isHeldMasked = ((message.AccessPointStatus & (int)AccessPointStatusMask.MaskedLockedHeldOpen) == (int)AccessPointStatusMask.MaskedLockedHeldOpen);

          // Make sure a masked status isn't also marked as non-masked because other obversation events can send along invalid masked status
          bool isForcedNow = ((message.AccessPointStatus & (int)AccessPointStatusMask.LockedForcedOpen) == (int)AccessPointStatusMask.LockedForcedOpen && !isForcedMasked);
          // These current flags pair with the previous ones above. Every report below fires on an
          // edge, a flag moving from one value to the other, never on a level that stays the same.
          bool isHeldNow = ((message.AccessPointStatus & (int)AccessPointStatusMask.LockedHeldOpen) == (int)AccessPointStatusMask.LockedHeldOpen && !isHeldMasked);

          // Current pre-alarm and extended held-open flags, used only in the rising-edge tests
          // below.
          bool isInPreAlarm = ((message.AccessPointStatus & (int)AccessPointStatusMask.InPreAlarm) == (int)AccessPointStatusMask.InPreAlarm);
          // As with the previous status, this flag is read only by the master control rules.
          bool isInExtendedHeldOpenMode = ((message.AccessPointStatus & (int)AccessPointStatusMask.InExtendedHeldOpenMode) == (int)AccessPointStatusMask.InExtendedHeldOpenMode);

          // At most one lookup code is chosen per transaction. The transaction code selects the
          // rule set, and within a set the first matching else-if wins. Any other transaction code
          // leaves the code empty.
          if (message.TransactionCode == (int)TransactionCode.TransactionProxyUnknown) {
            // A status rather than a change in status, so it is ignored to prevent spurious log reporting
          }
          else if (message.TransactionCode == (int)TransactionCode.EGPRangeStatus) {
            // Forced takes precedence over held. If forced newly rises while held is also set now,
            // in this transaction or earlier, the suffix is the sum of both mask values. If only
            // held newly rises, the suffix is the held value, or the sum when forced is already
            // set. Pre-alarm is reported only when neither alarm newly rose.
            if (isForcedNow && !previouslyForced) {
              lookupCode = $"dorvevia status:16-7-{(isHeldNow ? (int)AccessPointStatusMask.LockedForcedOpen + (int)AccessPointStatusMask.LockedHeldOpen : (int)AccessPointStatusMask.LockedForcedOpen)}";
            }
            else if (isHeldNow && !previouslyHeld) {
              lookupCode = $"dorvevia status:16-7-{(isForcedNow ? (int)AccessPointStatusMask.LockedForcedOpen + (int)AccessPointStatusMask.LockedHeldOpen : (int)AccessPointStatusMask.LockedHeldOpen)}";
            }
            else if (isInPreAlarm && !previouslyInPreAlarm) {
              // A rising pre-alarm uses the same code in both rule sets, so listeners cannot tell
              // which transaction code raised it.
              lookupCode = $"dorvevia status:16-7-{(int)AccessPointStatusMask.InPreAlarm}";
            }
          }
          else if (message.TransactionCode == (int)TransactionCode.MasterControlStatus) {
            // Falling alarms are checked first. Forced clearing gives a "dorvevia:secure-" code
            // carrying the forced value, or the forced-plus-held sum when held was also set
            // before. Only when no alarm falls are newly applied masks, then extended held-open
            // mode, then pre-alarm considered.
            if (!isForcedNow && previouslyForced) {
              lookupCode = $"dorvevia:secure-{(previouslyHeld ? (int)AccessPointStatusMask.LockedForcedOpen + (int)AccessPointStatusMask.LockedHeldOpen : (int)AccessPointStatusMask.LockedForcedOpen)}";
            }
            else if (!isHeldNow && previouslyHeld) {
              // Reached only when forced did not fall in this transaction, so a held alarm
              // clearing alone always reports just the held value.
              lookupCode = $"dorvevia:secure-{(int)AccessPointStatusMask.LockedHeldOpen}"; // 16
            }
            else if (!previouslyForcedMasked && isForcedMasked) {
              // A mask being applied is reported with the same "dorvevia status:16-7-" prefix as a
              // rising alarm and is told apart only by the masked value in the suffix. A mask
              // being removed gives no code.
              lookupCode = $"dorvevia status:16-7-{(int)AccessPointStatusMask.MaskedLockedForcedOpen}";
            }
            else if (!previouslyHeldMasked && isHeldMasked) {
              // The held mask is checked only when the forced mask did not also rise, so two masks
              // applied in one transaction report only the forced one.
              lookupCode = $"dorvevia status:16-7-{(int)AccessPointStatusMask.MaskedLockedHeldOpen}";
            }
            else if (isInExtendedHeldOpenMode && !previouslyInExtendedHeldOpenMode) {
              // Entering extended held-open mode is reported. Leaving it produces no code.
              lookupCode = $"dorvevia status:16-7-{(int)AccessPointStatusMask.InExtendedHeldOpenMode}";
            }
            else if (isInPreAlarm && !previouslyInPreAlarm) {
              // This is the last rule of the set, so pre-alarm is reported only when no alarm fell
              // and no mask or mode rose in the same transaction.
              lookupCode = $"dorvevia status:16-7-{(int)AccessPointStatusMask.InPreAlarm}";
            }
          }

          // If we have a reportable event, publish it
          if (!string.IsNullOrEmpty(lookupCode)) {
            // The door event is published under the computed code instead of message.LookupCode,
            // with the door model itself as data.
            MessagePump.Publish(new EventParams {
                                                    Instance = InFolder,
                                                    AppKey = "DorveviaService",
                                                    Moniker = new MonikerItem { Namespace = "DorveviaServiceEvents", Nickname = lookupCode },
                                                    Data = message.EventModel,
                                                    OccuredOn = message.TransactionTimeUTC,
                                                    LinkedObjects = relatedObjects.Any() ? relatedObjects.ToArray() : null
                                                });
          }

          // Publish Hardware Status
          try {
            // Failures of any kind while storing the status are swallowed, so the hardware-status
            // message below still goes out with the status held in memory.
            try {
              // The status saved here already holds the forced, held and contact fields set above,
              // even when no lookup code was chosen.
              await MessagePump.WebClient.UpdatePeripheralStatusAsync(reader, reader.Status);
            } catch (Exception ex) {
              // Exception -> no access to read or write status
            }

            // This hardware-status message is addressed to AssignedToClient rather than InFolder.
            // Any exception from publishing it is swallowed without logging by the outer catch.
            MessagePump.Publish(new EventParams {
                                                    Instance = AssignedToClient,
                                                    AppKey = "DorveviaService",
                                                    OccuredOn = message.TransactionTimeUTC,
                                                    Moniker = new MonikerItem { Namespace = "DorveviaServiceEvents", Nickname = "dorvevia:hardwareStatus" },
                                                    Data = new {
                                                                   Type = "Reader",
                                                                   reader.CommonName,
                                                                   reader.Status,
                                                                   reader.Key
                                                               },
                                                    LinkedObjects = relatedObjects.Any() ? relatedObjects.ToArray() : null
                                                });
          }
          catch (Exception e) {
            // Do nothing
          }
        }

        // Every door event ends here, whether or not a code was published.
        return;
      }

      // The downstream branch handles events about the module itself, such as communication,
      // cabinet tamper and power. It updates the module's cached status, version and stored
      // record.
      if (message.EventModel is DownstreamEvent) {
        // Modules are matched on a SioNumber equal to message.Source directly, not through a
        // reader, and an unknown module number ends the branch with nothing published.
        DorveviaDownstreamInfo downstream = Downstreams.SingleOrDefault(x => x.SioNumber == message.Source);
        if (downstream == null) {
          return;
        }

        ((DownstreamEvent)message.EventModel).Downstream = downstream.CommonName;
        // Module events link only the controller and the module.
        relatedObjects.Add(downstream.AsObjectLink("Downstream"));

        // Save Event
        try {
          // The event is saved first, with OccuredOn marked as UTC Kind. The module's status is
          // then derived from the same event.
          MessagePump.Publish(new EventParams {
                                                  Instance = InFolder,
                                                  AppKey = "DorveviaService",
                                                  OccuredOn = DateTime.SpecifyKind(message.TransactionTimeUTC, DateTimeKind.Utc),
                                                  Moniker = new MonikerItem { Namespace = "DorveviaServiceEvents", Nickname = message.LookupCode },
                                                  Data = message.EventModel,
                                                  LinkedObjects = relatedObjects.Any() ? relatedObjects.ToArray() : null
                                              });

          // Publish Hardware Status
          if (downstream.Status == null) {
            // A missing status is created fresh. An existing one is updated in place, so flags
            // this event type does not touch keep their earlier values.
            downstream.Status = new DownstreamStatusItem();
          }

          if (message.EventModel is DownstreamCommEvent) {
            // A communication event decides the online state and may also carry the firmware
            // version the module reports.
            DownstreamCommEvent commEvent = (DownstreamCommEvent)message.EventModel;
            string              reportedFirmware = commEvent.ReportedVersion;

            // IsOnline is decided by an exact Status text of "Online". Any other text, null
            // included, marks the module offline and stores the reason as the message.
            if (commEvent.Status == "Online") {
              if (!string.IsNullOrWhiteSpace(reportedFirmware) && downstream.Version != reportedFirmware && !reportedFirmware.StartsWith("0.0.0")) {
                await MessagePump.WebClient.SetVersionForDownstreamAsync(downstream, reportedFirmware);
                // The cache is updated only after the stored version is set, so a repeat of the
                // same report no longer differs and is not written again.
                downstream.Version = reportedFirmware;
              }

              downstream.Status.IsOnline = true;
              // A reason of exactly "Online" is stored as an empty message. Any other reason text
              // is kept even while the module is online.
              downstream.Status.CommunicationMessage = commEvent.Reason == "Online" ? string.Empty : commEvent.Reason;
            }
            else {
              // Going offline keeps the reason text as given, which may be null.
              downstream.Status.IsOnline = false;
              downstream.Status.CommunicationMessage = commEvent.Reason;
            }
          }
          else if (message.EventModel is DownstreamCabinetTamper && !(downstream is AperioHubInfo)) {
            // Any cabinet tamper status other than exactly "Secure", null included, counts as
            // tampered.
            downstream.Status.IsTampered = ((DownstreamCabinetTamper)message.EventModel).Status != "Secure";
          }
          else if (message.EventModel is DownstreamPowerTamper && !(downstream is AperioHubInfo)) {
            // Power is reported present only on an exact "Secure" status. Anything else clears
            // IsPowered.
            downstream.Status.IsPowered = ((DownstreamPowerTamper)message.EventModel).Status == "Secure";
          }

          // Update Database
          try {
            // Whatever the event type, the status is written back. Failures while writing it are
            // swallowed so the broadcast below still happens.
            await MessagePump.WebClient.UpdateDownstreamStatusAsync(downstream, downstream.Status);
          } catch (Exception ex) {
            // Exception -> no access to read or write status
          }

          // Send Status to SCP
          MessagePump.Publish(new EventParams {
                                                  Instance = InFolder,
                                                  AppKey = "DorveviaService",
                                                  OccuredOn = message.TransactionTimeUTC,
                                                  Moniker = new MonikerItem { Namespace = "DorveviaServiceEvents", Nickname = "dorvevia:hardwareStatus" },
                                                  Data = new {
                                                                 Type = "Downstream",
                                                                 downstream.CommonName,
                                                                 downstream.Status,
                                                                 downstream.Key
                                                             },
                                                  LinkedObjects = relatedObjects.Any() ? relatedObjects.ToArray() : null
                                              });
        } catch (FailedOutcomeException exception) {
          // A FailedOutcomeException from any publish in this branch is logged with its response
          // text. Once it is thrown, the remaining steps of the branch are skipped.
          Log.Error(exception, "{instance}/{macAddress} Failed to publish event {responseString}",
              AssignedToClient?.CommonName, MacAddress, exception.ResponseString);
        }

        // The downstream branch ends here for every module event.
        return;
      }

      if (message.EventModel is ScheduleEvent) {
        // Schedules are matched on Index, not on ControllerIndex. A schedule missing from the
        // cache drops the event unpublished.
        ScheduleInfo schedule = Schedules.SingleOrDefault(x => x.Index == message.Source);

        // This should never be null, but if a Schedule is deleted then we might get these errors
        if (schedule != null) {
          // ActiveSchedules is indexed by schedule number. An index at or past its length skips
          // the cache update, but the event is still named and published. Worked: with an array of
          // length 10, index 9 sets the last slot and index 10 sets nothing.
          if (schedule.Index < ActiveSchedules.Length) {
            // Only the exact text "Active" marks a schedule active. Any other status clears its
            // slot.
            ActiveSchedules[schedule.Index] = ((ScheduleEvent)message.EventModel).Status == "Active";
          }

          ((ScheduleEvent)message.EventModel).Schedule = schedule.CommonName;
          // Schedule events link the controller and the schedule only. Schedules have no
          // downstream module.
          relatedObjects.Add(schedule.AsObjectLink("Schedule"));

          try {
            MessagePump.Publish(new EventParams {
                                                    Instance = InFolder,
                                                    AppKey = "DorveviaService",
                                                    OccuredOn = message.TransactionTimeUTC,
                                                    Moniker = new MonikerItem { Namespace = "DorveviaServiceEvents", Nickname = message.LookupCode },
                                                    Data = message.EventModel,
                                                    LinkedObjects = relatedObjects.Any() ? relatedObjects.ToArray() : null
                                                });
          } catch (FailedOutcomeException exception) {
            // Schedule events keep no stored status, so a failed publish is logged and nothing
            // else is rolled back.
            Log.Error(exception, "{instance}/{macAddress} Failed to publish event {responseString}",
                AssignedToClient?.CommonName, MacAddress, exception.ResponseString);
          }
        }

        // The schedule branch ends here whether or not the schedule was found.
        return;
      }

      if (message.EventModel is InputEvent) {
        // Inputs are matched by ControllerIndex. An unknown index ends the branch with nothing
        // published and no status stored.
        DorveviaInputInfo input = Inputs.SingleOrDefault(x => x.ControllerIndex == message.Source);

        if (input != null) {
          ((InputEvent)message.EventModel).Input = input.CommonName;
          relatedObjects.Add(input.AsObjectLink("Input"));

          // The input's module comes from its own SioNumber. A missing module leaves out only its
          // name and link.
          DorveviaDownstreamInfo downstream = Downstreams.SingleOrDefault(x => x.SioNumber == input.SioNumber);
          if (downstream != null) {
            ((InputEvent)message.EventModel).Downstream = downstream.CommonName;
            relatedObjects.Add(downstream.AsObjectLink("Downstream"));
          }

          // A Status that is null or of another type is replaced by a fresh InputStatusItem. An
          // existing one is updated in place.
          if (input.Status == null || !(input.Status is InputStatusItem)) {
            input.Status = new InputStatusItem();
          }

          // A faulted input keeps its last IsActivated value and only sets the fault flag and
          // diagnostics. A normal event clears the fault and sets activation from an exact
          // "Activated".
          if (message.EventModel is FaultedInput) {
            ((InputStatusItem)input.Status).IsFaulted = true;
            ((InputStatusItem)input.Status).FaultMessage = ((FaultedInput)message.EventModel).Diagnostics;
          }
          else {
            ((InputStatusItem)input.Status).IsActivated = ((InputEvent)message.EventModel).Status == "Activated";
            ((InputStatusItem)input.Status).IsFaulted = false;
            ((InputStatusItem)input.Status).FaultMessage = string.Empty;
          }

          // Save Event
          try {
            // The order is event, then stored status, then hardware status. The event goes out
            // even if storing the status fails later.
            MessagePump.Publish(new EventParams {
                                                    Instance = InFolder,
                                                    AppKey = "DorveviaService",
                                                    OccuredOn = message.TransactionTimeUTC,
                                                    Moniker = new MonikerItem { Namespace = "DorveviaServiceEvents", Nickname = message.LookupCode },
                                                    Data = message.EventModel,
                                                    LinkedObjects = relatedObjects.Any() ? relatedObjects.ToArray() : null
                                                });

            // Publish Hardware Status
            try {
              // Failures while storing the input status are swallowed so the hardware-status
              // message still goes out.
              await MessagePump.WebClient.UpdatePeripheralStatusAsync(input, input.Status);
            } catch (Exception ex) {
              // Exception -> no access to read or write status
            }

            // Input hardware status is sent to InFolder with the input's name, status and key.
            MessagePump.Publish(new EventParams {
                                                    Instance = InFolder,
                                                    AppKey = "DorveviaService",
                                                    OccuredOn = message.TransactionTimeUTC,
                                                    Moniker = new MonikerItem { Namespace = "DorveviaServiceEvents", Nickname = "dorvevia:hardwareStatus" },
                                                    Data = new {
                                                                   Type = "Input",
                                                                   input.CommonName,
                                                                   input.Status,
                                                                   input.Key
                                                               },
                                                    LinkedObjects = relatedObjects.Any() ? relatedObjects.ToArray() : null
                                                });
          } catch (FailedOutcomeException exception) {
            // A FailedOutcomeException from either publish is logged, and any step after it is
            // skipped.
            Log.Error(exception, "{instance}/{macAddress} Failed to publish event {responseString}",
                AssignedToClient?.CommonName, MacAddress, exception.ResponseString);
          }
        }

        // The input branch ends here whether or not the input was found.
        return;
      }

      // The REX branch only names and publishes. It keeps no status for the reader.
      if (message.EventModel is RexEvent) {
        DorveviaReaderInfo reader = Readers.SingleOrDefault(x => x.ControllerIndex == message.Source);

        if (reader != null) {
          // Transactions whose LookupCode contains lowercase "rex" are dropped for readers with
          // RecordRexEvents off. The match is case-sensitive, so codes without that exact
          // substring are still published.
          if (message.LookupCode.Contains("rex") && !reader.RecordRexEvents) {
            return;
          }

          ((RexEvent)message.EventModel).Reader = reader.CommonName;
          // Names and links are set only after the RecordRexEvents filter, so a dropped event is
          // left untouched.
          relatedObjects.Add(reader.AsObjectLink("Reader"));

          DorveviaDownstreamInfo downstream = Downstreams.SingleOrDefault(x => x.SioNumber == reader.SioNumber);
          if (downstream != null) {
            ((RexEvent)message.EventModel).Downstream = downstream.CommonName;
            relatedObjects.Add(downstream.AsObjectLink("Downstream"));
          }

          try {
            MessagePump.Publish(new EventParams {
                                                    Instance = InFolder,
                                                    AppKey = "DorveviaService",
                                                    OccuredOn = message.TransactionTimeUTC,
                                                    Moniker = new MonikerItem { Namespace = "DorveviaServiceEvents", Nickname = message.LookupCode },
                                                    Data = message.EventModel,
                                                    LinkedObjects = relatedObjects.Any() ? relatedObjects.ToArray() : null
                                                });
          } catch (FailedOutcomeException exception) {
            // A failed publish is only logged, since no status was changed here.
            Log.Error(exception, "{instance}/{macAddress} Failed to publish event {responseString}",
                AssignedToClient?.CommonName, MacAddress, exception.ResponseString);
          }
        }


        // REX events end here even when the reader is unknown.
        return;
      }

      // Controller tamper updates the controller model's own status, since it does not belong to
      // any peripheral.
      if (message.EventModel is ControllerTamperStatus) {
        try {
          if (ControllerModel.Status == null) {
            // A null controller status is created once and then updated in place by both
            // controller branches, so tamper and battery flags accumulate on one object.
            ControllerModel.Status = new ControllerStatusItem();
          }

          // Only an exact "Alarm" status counts as tampered. Any other text clears the flag.
          ControllerModel.Status.IsTampered = ((ControllerTamperStatus)message.EventModel).Status == "Alarm";

          // Update Database
          try {
            // In the controller branches the status is stored before the event is published, the
            // reverse of most peripheral branches. Failures while storing are swallowed.
            await MessagePump.WebClient.UpdateControllerStatusAsync(ControllerModel, ControllerModel.Status);
          } catch (Exception ex) {
            // Exception -> no access to read or write status
          }

          // The tamper event goes out under the transaction's LookupCode, followed by a
          // hardware-status message that carries the controller status just stored.
          MessagePump.Publish(new EventParams {
                                                  Instance = InFolder,
                                                  AppKey = "DorveviaService",
                                                  OccuredOn = message.TransactionTimeUTC,
                                                  Moniker = new MonikerItem { Namespace = "DorveviaServiceEvents", Nickname = message.LookupCode },
                                                  Data = message.EventModel,
                                                  LinkedObjects = relatedObjects.Any() ? relatedObjects.ToArray() : null
                                              });

          MessagePump.Publish(new EventParams {
                                                  Instance = InFolder,
                                                  AppKey = "DorveviaService",
                                                  OccuredOn = message.TransactionTimeUTC,
                                                  Moniker = new MonikerItem { Namespace = "DorveviaServiceEvents", Nickname = "dorvevia:hardwareStatus" },
                                                  Data = new {
                                                                 Type = "Controller",
                                                                 ControllerModel.CommonName,
                                                                 ControllerModel.Status,
                                                                 ControllerModel.Key
                                                             },
                                                  LinkedObjects = relatedObjects.Any() ? relatedObjects.ToArray() : null
                                              });
        } catch (FailedOutcomeException exception) {
          // A FailedOutcomeException from either publish is logged. If the first publish fails,
          // the hardware-status message is not sent.
          Log.Error(exception, "{instance}/{macAddress} Failed to publish event {responseString}",
              AssignedToClient?.CommonName, MacAddress, exception.ResponseString);
        }

        return;
      }

      // The battery branch also feeds the controller's own status and reuses the object the tamper
      // branch may have created.
      if (message.EventModel is ControllerBatteryStatus) {
        try {
          if (ControllerModel.Status == null) {
            ControllerModel.Status = new ControllerStatusItem();
          }

          // For controllers of the first model type excluded here, battery-low is always false
          // whatever the text says. For all others, only an exact "Low" sets it.
          ControllerModel.Status.IsBatteryLow = !(ControllerModel is Ep1501Info) && ((ControllerBatteryStatus)message.EventModel).BatteryStatus == "Low";

          // The fault flag is always false for both excluded model types. For other controllers it
          // is true only on an exact "Active".
          ControllerModel.Status.IsFaulted = !(ControllerModel is Ep1501Info) && !(ControllerModel is Lp1501Info) && ((ControllerBatteryStatus)message.EventModel).FaultStatus == "Active";

          // Update Database
          try {
            // The status is stored before publishing, and storage failures are swallowed.
            await MessagePump.WebClient.UpdateControllerStatusAsync(ControllerModel, ControllerModel.Status);
          } catch (Exception ex) {
            // Exception -> no access to read or write status
          }

          MessagePump.Publish(new EventParams {
                                                  Instance = InFolder,
                                                  AppKey = "DorveviaService",
                                                  OccuredOn = message.TransactionTimeUTC,
                                                  Moniker = new MonikerItem { Namespace = "DorveviaServiceEvents", Nickname = message.LookupCode },
                                                  Data = message.EventModel,
                                                  LinkedObjects = relatedObjects.Any() ? relatedObjects.ToArray() : null
                                              });

          // The controller hardware-status message is the same shape in both controller branches,
          // so listeners see tamper and battery changes together in one status object.
          MessagePump.Publish(new EventParams {
                                                  Instance = InFolder,
                                                  AppKey = "DorveviaService",
                                                  OccuredOn = message.TransactionTimeUTC,
                                                  Moniker = new MonikerItem { Namespace = "DorveviaServiceEvents", Nickname = "dorvevia:hardwareStatus" },
                                                  Data = new {
                                                                 Type = "Controller",
                                                                 ControllerModel.CommonName,
                                                                 ControllerModel.Status,
                                                                 ControllerModel.Key
                                                             },
                                                  LinkedObjects = relatedObjects.Any() ? relatedObjects.ToArray() : null
                                              });
        } catch (FailedOutcomeException exception) {
          // As with tamper, a failed first publish also skips the hardware-status message.
          Log.Error(exception, "{instance}/{macAddress} Failed to publish event {responseString}",
              AssignedToClient?.CommonName, MacAddress, exception.ResponseString);
        }

        return;
      }

      // Reader mode events copy the controller-reported mode into the reader's cached status and
      // broadcast it.
      if (message.EventModel is ReaderMode) {
        DorveviaReaderInfo reader = Readers.SingleOrDefault(x => x.ControllerIndex == message.Source);

        // An unknown reader index drops the mode event with nothing stored or published.
        if (reader != null) {
          ((ReaderMode)message.EventModel).Reader = reader.CommonName;
          relatedObjects.Add(reader.AsObjectLink("Reader"));

          DorveviaDownstreamInfo downstream = Downstreams.SingleOrDefault(x => x.SioNumber == reader.SioNumber);
          if (downstream != null) {
            ((ReaderMode)message.EventModel).Downstream = downstream.CommonName;
            relatedObjects.Add(downstream.AsObjectLink("Downstream"));
          }

          try {
            // A reader Status of any other type is replaced. An existing ReaderStatusItem keeps
            // its door, tamper and REX fields while Mode changes.
            if (reader.Status == null || !(reader.Status is ReaderStatusItem)) {
              reader.Status = new ReaderStatusItem();
            }

            ((ReaderStatusItem)reader.Status).Mode = ((ReaderMode)message.EventModel).Mode;

            // Update Database
            try {
              // The mode is stored before the event is published here. Failures while storing are
              // swallowed.
              await MessagePump.WebClient.UpdatePeripheralStatusAsync(reader, reader.Status);
            } catch (Exception ex) {
              // Exception -> no access to read or write status
            }

            // The mode event goes out first, then the hardware-status message with the updated
            // reader status.
            MessagePump.Publish(new EventParams {
                                                    Instance = InFolder,
                                                    AppKey = "DorveviaService",
                                                    OccuredOn = message.TransactionTimeUTC,
                                                    Moniker = new MonikerItem { Namespace = "DorveviaServiceEvents", Nickname = message.LookupCode },
                                                    Data = message.EventModel,
                                                    LinkedObjects = relatedObjects.Any() ? relatedObjects.ToArray() : null
                                                });

            MessagePump.Publish(new EventParams {
                                                    Instance = InFolder,
                                                    AppKey = "DorveviaService",
                                                    OccuredOn = message.TransactionTimeUTC,
                                                    Moniker = new MonikerItem { Namespace = "DorveviaServiceEvents", Nickname = "dorvevia:hardwareStatus" },
                                                    Data = new {
                                                                   Type = "Reader",
                                                                   reader.CommonName,
                                                                   reader.Status,
                                                                   reader.Key
                                                               },
                                                    LinkedObjects = relatedObjects.Any() ? relatedObjects.ToArray() : null
                                                });
          } catch (FailedOutcomeException exception) {
            // A FailedOutcomeException is logged. If it comes from the first publish, the
            // hardware-status message is not sent.
            Log.Error(exception, "{instance}/{macAddress} Failed to publish event {responseString}",
                AssignedToClient?.CommonName, MacAddress, exception.ResponseString);
          }
        }

        return;
      }

      // System events look up no hardware, so they link only the controller.
      if (message.EventModel is SystemEvent) {
        try {
          // System events are addressed to AssignedToClient rather than InFolder.
          MessagePump.Publish(new EventParams {
                                                  Instance = AssignedToClient,
                                                  AppKey = "DorveviaService",
                                                  OccuredOn = message.TransactionTimeUTC,
                                                  Moniker = new MonikerItem { Namespace = "DorveviaServiceEvents", Nickname = message.LookupCode },
                                                  Data = message.EventModel,
                                                  LinkedObjects = relatedObjects.Any() ? relatedObjects.ToArray() : null
                                              });
        } catch (FailedOutcomeException exception) {
          Log.Error(exception, "{instance}/{macAddress} Failed to publish event {responseString}",
              AssignedToClient?.CommonName, MacAddress, exception.ResponseString);
        }

        return;
      }

      // The REX status branch tracks whether a reader's request-to-exit input is faulted. It
      // publishes only when the fault is being set or cleared.
      if (message.EventModel is ReaderRexStatus) {
        // An unknown reader ends the branch before any names are set.
        DorveviaReaderInfo reader = Readers.SingleOrDefault(x => x.ControllerIndex == message.Source);
        if (reader == null) {
          return;
        }

        ((ReaderRexStatus)message.EventModel).Reader = reader.CommonName;
        relatedObjects.Add(reader.AsObjectLink("Reader"));

        // The module comes from the reader's SioNumber, as in the other reader branches.
        DorveviaDownstreamInfo sio = Downstreams.SingleOrDefault(x => x.SioNumber == reader.SioNumber);
        if (sio != null) {
          ((ReaderRexStatus)message.EventModel).Downstream = sio.CommonName;
          relatedObjects.Add(sio.AsObjectLink("Downstream"));
        }

        try {
          // A reader status of another type, or null, is replaced before the fault fields are
          // touched, even if the code below then returns without publishing.
          if (reader.Status == null || !(reader.Status is ReaderStatusItem)) {
            reader.Status = new ReaderStatusItem();
          }

          // If the REX bit is marked, then the REX is faulted
          if (message.EventModel is FaultedReaderRexStatus && reader.ObjectLinks?.Any(x => x.Relation == "Rex") == true) {
            ((ReaderStatusItem)reader.Status).RexFaulted = true;
            ((ReaderStatusItem)reader.Status).RexMessage = ((FaultedReaderRexStatus)message.EventModel).Diagnostics;
          }

          // When the status is no longer faulted, clear it out
          else if ((((ReaderRexStatus)message.EventModel).PreviousStatus & 0x80) == 0 &&
                   (((ReaderRexStatus)message.EventModel).PreviousStatus & 0x08) == 0) {
            ((ReaderStatusItem)reader.Status).RexFaulted = false;
            ((ReaderStatusItem)reader.Status).RexMessage = string.Empty;
          }
          else {
            // Reached when the event is not a faulted status on a reader with a "Rex" link, and
            // PreviousStatus still has bit 0x80 or bit 0x08 set. Nothing is published or stored,
            // though names and a fresh status object may already be set in memory. Worked:
            // PreviousStatus 0x08 returns here, while 0x00 clears the fault, even for a faulted
            // event on a reader with no "Rex" link.
            return;
          }

          // The REX status event is published before the status is stored, so listeners can see it
          // even if storing then fails.
          MessagePump.Publish(new EventParams {
                                                  Instance = InFolder,
                                                  AppKey = "DorveviaService",
                                                  OccuredOn = message.TransactionTimeUTC,
                                                  Moniker = new MonikerItem { Namespace = "DorveviaServiceEvents", Nickname = message.LookupCode },
                                                  Data = message.EventModel,
                                                  LinkedObjects = relatedObjects.Any() ? relatedObjects.ToArray() : null
                                              });
          // Update Database
          try {
            // Failures while storing are swallowed, so the hardware-status message still carries
            // the fault state held in memory.
            await MessagePump.WebClient.UpdatePeripheralStatusAsync(reader, reader.Status);
          } catch (Exception ex) {
            // Exception -> no access to read or write status
          }

          MessagePump.Publish(new EventParams {
                                                  Instance = InFolder,
                                                  AppKey = "DorveviaService",
                                                  OccuredOn = message.TransactionTimeUTC,
                                                  Moniker = new MonikerItem { Namespace = "DorveviaServiceEvents", Nickname = "dorvevia:hardwareStatus" },
                                                  Data = new {
                                                                 Type = "Reader",
                                                                 reader.CommonName,
                                                                 reader.Status,
                                                                 reader.Key
                                                             },
                                                  LinkedObjects = relatedObjects.Any() ? relatedObjects.ToArray() : null
                                              });
        } catch (FailedOutcomeException exception) {
          // A FailedOutcomeException from either publish is logged. If it comes from the first,
          // the hardware-status message is not sent.
          Log.Error(exception, "{instance}/{macAddress} Failed to publish event {responseString}",
              AssignedToClient?.CommonName, MacAddress, exception.ResponseString);
        }

        return;
      }

      // The output branch mirrors the input branch: it names the output, records its activation or
      // fault, and stores and broadcasts the status.
      if (message.EventModel is OutputEvent) {
        // Outputs are matched by ControllerIndex, and an unknown output drops the event.
        DorveviaOutputInfo output = Outputs.SingleOrDefault(x => x.ControllerIndex == message.Source);
        if (output == null) {
          return;
        }

        ((OutputEvent)message.EventModel).Output = output.CommonName;
        relatedObjects.Add(output.AsObjectLink("Output"));

        DorveviaDownstreamInfo downstream = Downstreams.SingleOrDefault(x => x.SioNumber == output.SioNumber);
        if (downstream != null) {
          ((OutputEvent)message.EventModel).Downstream = downstream.CommonName;
          relatedObjects.Add(downstream.AsObjectLink("Downstream"));
        }

        try {
          // A Status that is null or of another type is replaced by a fresh OutputStatusItem. An
          // existing one is updated in place.
          if (!(output.Status is OutputStatusItem)) {
            output.Status = new OutputStatusItem();
          }

          // A faulted output keeps its last IsActivated value. A normal event clears the fault
          // first and then sets activation from an exact "Activated".
          if (message.EventModel is FaultedOutput) {
            ((OutputStatusItem)output.Status).IsFaulted = true;
            ((OutputStatusItem)output.Status).FaultMessage = ((FaultedOutput)message.EventModel).Diagnostics;
          }
          else {
            ((OutputStatusItem)output.Status).IsFaulted = false;
            ((OutputStatusItem)output.Status).FaultMessage = string.Empty;
            ((OutputStatusItem)output.Status).IsActivated = ((OutputEvent)message.EventModel).Status == "Activated";
          }

          // The event is published before the status is stored, unlike the input branch, which
          // also publishes first but inside the same try.
          MessagePump.Publish(new EventParams {
                                                  Instance = InFolder,
                                                  AppKey = "DorveviaService",
                                                  OccuredOn = message.TransactionTimeUTC,
                                                  Moniker = new MonikerItem { Namespace = "DorveviaServiceEvents", Nickname = message.LookupCode },
                                                  Data = message.EventModel,
                                                  LinkedObjects = relatedObjects.Any() ? relatedObjects.ToArray() : null
                                              });
          // Update Database
          try {
            // Failures while storing output status are swallowed so the broadcast below still
            // happens.
            await MessagePump.WebClient.UpdatePeripheralStatusAsync(output, output.Status);
          } catch (Exception ex) {
            // Exception -> no access to read or write status
          }

          MessagePump.Publish(new EventParams {
                                                  Instance = InFolder,
                                                  AppKey = "DorveviaService",
                                                  OccuredOn = message.TransactionTimeUTC,
                                                  Moniker = new MonikerItem { Namespace = "DorveviaServiceEvents", Nickname = "dorvevia:hardwareStatus" },
                                                  Data = new {
                                                                 Type = "Output",
                                                                 output.CommonName,
                                                                 output.Status,
                                                                 output.Key
                                                             },
                                                  LinkedObjects = relatedObjects.Any() ? relatedObjects.ToArray() : null
                                              });
        } catch (FailedOutcomeException exception) {
          // A failed publish is logged, and any later step in the branch is skipped.
          Log.Error(exception, "{instance}/{macAddress} Failed to publish event {responseString}",
              AssignedToClient?.CommonName, MacAddress, exception.ResponseString);
        }

        return;
      }

      // Reader tamper keeps a tamper flag and message on the reader's status. It is ignored for
      // the lock-reader types.
      if (message.EventModel is ReaderTamper) {
        DorveviaReaderInfo reader = Readers.SingleOrDefault(x => x.ControllerIndex == message.Source);

        // The three lock-reader types are excluded here. They carry bezel and magnetic tamper
        // flags in their lock status instead, set by the lock feature branch further down.
        if (reader == null
            || reader is Ad400ReaderInfo
            || reader is NdeReaderInfo
            || reader is LeReaderInfo) {
          return;
        }

        ((ReaderTamper)message.EventModel).Reader = reader.CommonName;
        relatedObjects.Add(reader.AsObjectLink("Reader"));

        // The module is found through the reader's SioNumber and is optional.
        DorveviaDownstreamInfo sio = Downstreams.SingleOrDefault(x => x.SioNumber == reader.SioNumber);
        if (sio != null) {
          ((ReaderTamper)message.EventModel).Downstream = sio.CommonName;
          relatedObjects.Add(sio.AsObjectLink("Downstream"));
        }

        // Publish status and update DB
        try {
          // A Status that is null or of another type is replaced. An existing one keeps its door,
          // mode and REX fields.
          if (!(reader.Status is ReaderStatusItem)) {
            reader.Status = new ReaderStatusItem();
          }

          ((ReaderStatusItem)reader.Status).IsTampered = ((ReaderTamper)message.EventModel).Status != "Secure";
          // Worked: a status of "Secure" gives IsTampered false and an empty TamperMessage. Any
          // other text, for example "Tamper", gives true and keeps that text as the message.
          bool? isTampered = ((ReaderStatusItem)reader.Status).IsTampered;
          ((ReaderStatusItem)reader.Status).TamperMessage = isTampered.HasValue &&
                                                            isTampered.Value
                                                              ? ((ReaderTamper)message.EventModel).Status
                                                              : string.Empty;

          // The tamper event is published first, then the status is stored, then the
          // hardware-status message goes out.
          MessagePump.Publish(new EventParams {
                                                  Instance = InFolder,
                                                  AppKey = "DorveviaService",
                                                  OccuredOn = message.TransactionTimeUTC,
                                                  Moniker = new MonikerItem { Namespace = "DorveviaServiceEvents", Nickname = message.LookupCode },
                                                  Data = message.EventModel,
                                                  LinkedObjects = relatedObjects.Any() ? relatedObjects.ToArray() : null
                                              });

          // Update Database
          try {
            // Failures while storing are swallowed, so the broadcast carries the tamper state held
            // in memory.
            await MessagePump.WebClient.UpdatePeripheralStatusAsync(reader, reader.Status);
          } catch (Exception ex) {
            // Exception -> no access to read or write status
          }

          MessagePump.Publish(new EventParams {
                                                  Instance = InFolder,
                                                  AppKey = "DorveviaService",
                                                  OccuredOn = message.TransactionTimeUTC,
                                                  Moniker = new MonikerItem { Namespace = "DorveviaServiceEvents", Nickname = "dorvevia:hardwareStatus" },
                                                  Data = new {
                                                                 Type = "Reader",
                                                                 reader.CommonName,
                                                                 reader.Status,
                                                                 reader.Key
                                                             },
                                                  LinkedObjects = relatedObjects.Any() ? relatedObjects.ToArray() : null
                                              });
        } catch (FailedOutcomeException exception) {
          // A FailedOutcomeException is logged. If it comes from the first publish, the status is
          // neither stored nor broadcast.
          Log.Error(exception, "{instance}/{macAddress} Failed to publish event {responseString}",
              AssignedToClient?.CommonName, MacAddress, exception.ResponseString);
        }

        return;
      }

      // Area status events keep no stored state. They are only named and published.
      if (message.EventModel is AreaStatus) {
        // Local areas are matched on Index. An unknown area drops the event.
        LocalAreaInfo area = LocalAreas.SingleOrDefault(x => x.Index == message.Source);
        if (area != null) {
          // The area link is added before the name is set. Both happen only when the area is
          // known.
          relatedObjects.Add(area.AsObjectLink("LocalArea"));
          ((AreaStatus)message.EventModel).Area = area.CommonName;
          MessagePump.Publish(new EventParams {
                                                  Instance = InFolder,
                                                  AppKey = "DorveviaService",
                                                  OccuredOn = message.TransactionTimeUTC,
                                                  Moniker = new MonikerItem { Namespace = "DorveviaServiceEvents", Nickname = message.LookupCode },
                                                  Data = message.EventModel,
                                                  LinkedObjects = relatedObjects.Any() ? relatedObjects.ToArray() : null
                                              });
        }

        return;
      }

      // Trigger events are only named and published. No status is kept.
      if (message.EventModel is TriggerStatus) {
        // Triggers are matched by ControllerIndex, and an unknown trigger drops the event.
        HgTriggerInfo trigger = Triggers.SingleOrDefault(x => x.ControllerIndex == message.Source);
        if (trigger != null) {
          relatedObjects.Add(trigger.AsObjectLink("Trigger"));
          ((TriggerStatus)message.EventModel).Trigger = trigger.CommonName;
          MessagePump.Publish(new EventParams {
                                                  Instance = InFolder,
                                                  AppKey = "DorveviaService",
                                                  OccuredOn = message.TransactionTimeUTC,
                                                  Moniker = new MonikerItem { Namespace = "DorveviaServiceEvents", Nickname = message.LookupCode },
                                                  Data = message.EventModel,
                                                  LinkedObjects = relatedObjects.Any() ? relatedObjects.ToArray() : null
                                              });
        }

        return;
      }

      // Trigger variable status transactions are dropped with no publish and no status change.
      if (message.EventModel is TriggerVariableStatus) {
        return;
      }

      // Procedure events, like trigger events, are only named and published.
      if (message.EventModel is ProcedureEvent) {
        // Procedures are matched by ControllerIndex, and an unknown procedure drops the event.
        HgProcedureInfo procedure = Procedures.SingleOrDefault(x => x.ControllerIndex == message.Source);
        if (procedure != null) {
          relatedObjects.Add(procedure.AsObjectLink("Procedure"));
          ((ProcedureEvent)message.EventModel).Procedure = procedure.CommonName;
          MessagePump.Publish(new EventParams {
                                                  Instance = InFolder,
                                                  AppKey = "DorveviaService",
                                                  OccuredOn = message.TransactionTimeUTC,
                                                  Moniker = new MonikerItem { Namespace = "DorveviaServiceEvents", Nickname = message.LookupCode },
                                                  Data = message.EventModel,
                                                  LinkedObjects = relatedObjects.Any() ? relatedObjects.ToArray() : null
                                              });
        }

        return;
      }

      // The lock feature branch records feature states reported by lock readers on the reader's
      // cached LockStatus and publishes the event.
      if (message.EventModel is SchlageEvent) {
        // An unknown reader drops the feature event. A known reader always gets its names and
        // links filled before the type checks below.
        DorveviaReaderInfo reader = Readers.SingleOrDefault(x => x.ControllerIndex == message.Source);

        if (reader != null) {
          ((SchlageEvent)message.EventModel).Reader = reader.CommonName;
          relatedObjects.Add(reader.AsObjectLink("Reader"));

          DorveviaDownstreamInfo sio = Downstreams.SingleOrDefault(x => x.SioNumber == reader.SioNumber);
          if (sio != null) {
            ((SchlageEvent)message.EventModel).Downstream = sio.CommonName;
            relatedObjects.Add(sio.AsObjectLink("Downstream"));
          }

          // Only the three lock-reader types update lock status and publish. Any other reader type
          // gets names and links but nothing is published. The three blocks are identical apart
          // from the cast. LockStatus lives only on the cached reader, because this branch neither
          // stores it nor sends a hardware-status message.
          if (reader is Ad400ReaderInfo) {
            if (((Ad400ReaderInfo)reader).LockStatus == null) {
              ((Ad400ReaderInfo)reader).LockStatus = new SchlageStatusItem();
            }

            // Marks events whose publish depends on the reader's RecordRexEvents setting. It stays
            // false for every feature except Request to Enter.
            bool nonEssentialFeatureEvent = false;
            string feature = ((SchlageEvent)message.EventModel).Feature;
            // Feature names must match exactly. An unknown feature changes no flag but is still
            // published, because it is not marked non-essential. Each flag is true only for an
            // exact "Active". Worked: Feature "Deadbolt" with Status "Active" sets
            // IsDeadboltActive and publishes. Feature "Request to Enter" on a reader with
            // RecordRexEvents off sets IsRequesttoEnterActive but publishes nothing.
            switch (feature) {
              case "Interior Push Button":
                ((Ad400ReaderInfo)reader).LockStatus.IsIPBActive =
                    ((SchlageEvent)message.EventModel).Status ==
                    "Active";
                break;
              case "Deadbolt":
                ((Ad400ReaderInfo)reader).LockStatus.IsDeadboltActive =
                    ((SchlageEvent)message.EventModel).Status == "Active";
                break;
              case "Request to Enter":
                ((Ad400ReaderInfo)reader).LockStatus.IsRequesttoEnterActive =
                    ((SchlageEvent)message.EventModel).Status == "Active";
                // Request to Enter is the only feature marked non-essential, so it is the only one
                // held back when RecordRexEvents is off.
                nonEssentialFeatureEvent = true;
                break;
              case "Motor Stall":
                ((Ad400ReaderInfo)reader).LockStatus.IsMotorStallActive =
                    ((SchlageEvent)message.EventModel).Status == "Active";
                break;
              case "Lock Clutch":
                ((Ad400ReaderInfo)reader).LockStatus.IsLockClutchActive =
                    ((SchlageEvent)message.EventModel).Status == "Active";
                break;
              case "Low Battery":
                ((Ad400ReaderInfo)reader).LockStatus.IsLowBatteryActive =
                    ((SchlageEvent)message.EventModel).Status == "Active";
                break;
              case "Critical Battery":
                ((Ad400ReaderInfo)reader).LockStatus.IsCriticalBatteryActive =
                    ((SchlageEvent)message.EventModel).Status == "Active";
                break;
              case "Bezel Tamper":
                ((Ad400ReaderInfo)reader).LockStatus.IsBezelTamperActive =
                    ((SchlageEvent)message.EventModel).Status == "Active";
                break;
              case "Keyswitch":
                ((Ad400ReaderInfo)reader).LockStatus.IsKeyswitchActive =
                    ((SchlageEvent)message.EventModel).Status == "Active";
                break;
              case "RF Loss":
                ((Ad400ReaderInfo)reader).LockStatus.IsRFLossActive =
                    ((SchlageEvent)message.EventModel).Status == "Active";
                break;
              case "Magnetic Tamper":
                ((Ad400ReaderInfo)reader).LockStatus.IsMagneticTamperActive =
                    ((SchlageEvent)message.EventModel).Status == "Active";
                break;
            }

            // Only publish Request To Enter events if the reader is configured to do so
            if (reader.RecordRexEvents || !nonEssentialFeatureEvent) {
              // Save Event
              MessagePump.Publish(new EventParams {
                                                      Instance = InFolder,
                                                      AppKey = "DorveviaService",
                                                      OccuredOn = message.TransactionTimeUTC,
                                                      Moniker = new MonikerItem { Namespace = "DorveviaServiceEvents", Nickname = message.LookupCode },
                                                      Data = message.EventModel,
                                                      LinkedObjects = relatedObjects.Any() ? relatedObjects.ToArray() : null
                                                  });
            }
          }
          else if (reader is NdeReaderInfo) {
            // The same feature handling applies to the second lock-reader type, starting from a
            // fresh SchlageStatusItem when none is cached yet.
            if (((NdeReaderInfo)reader).LockStatus == null) {
              ((NdeReaderInfo)reader).LockStatus = new SchlageStatusItem();
            }

            bool nonEssentialFeatureEvent = false;
            string feature = ((SchlageEvent)message.EventModel).Feature;
            switch (feature) {
              case "Interior Push Button":
                ((NdeReaderInfo)reader).LockStatus.IsIPBActive =
                    ((SchlageEvent)message.EventModel).Status ==
                    "Active";
                break;
              case "Deadbolt":
                ((NdeReaderInfo)reader).LockStatus.IsDeadboltActive =
                    ((SchlageEvent)message.EventModel).Status == "Active";
                break;
              case "Request to Enter":
                ((NdeReaderInfo)reader).LockStatus.IsRequesttoEnterActive =
                    ((SchlageEvent)message.EventModel).Status == "Active";
                // As in the block above, only Request to Enter is gated by RecordRexEvents.
                nonEssentialFeatureEvent = true;
                break;
              case "Motor Stall":
                ((NdeReaderInfo)reader).LockStatus.IsMotorStallActive =
                    ((SchlageEvent)message.EventModel).Status == "Active";
                break;
              case "Lock Clutch":
                ((NdeReaderInfo)reader).LockStatus.IsLockClutchActive =
                    ((SchlageEvent)message.EventModel).Status == "Active";
                break;
              case "Low Battery":
                ((NdeReaderInfo)reader).LockStatus.IsLowBatteryActive =
                    ((SchlageEvent)message.EventModel).Status == "Active";
                break;
              case "Critical Battery":
                ((NdeReaderInfo)reader).LockStatus.IsCriticalBatteryActive =
                    ((SchlageEvent)message.EventModel).Status == "Active";
                break;
              case "Bezel Tamper":
                ((NdeReaderInfo)reader).LockStatus.IsBezelTamperActive =
                    ((SchlageEvent)message.EventModel).Status == "Active";
                break;
              case "Keyswitch":
                ((NdeReaderInfo)reader).LockStatus.IsKeyswitchActive =
                    ((SchlageEvent)message.EventModel).Status == "Active";
                break;
              case "RF Loss":
                ((NdeReaderInfo)reader).LockStatus.IsRFLossActive =
                    ((SchlageEvent)message.EventModel).Status == "Active";
                break;
              case "Magnetic Tamper":
                ((NdeReaderInfo)reader).LockStatus.IsMagneticTamperActive =
                    ((SchlageEvent)message.EventModel).Status == "Active";
                break;
            }

            // Only publish Request To Enter events if the reader is configured to do so
            if (reader.RecordRexEvents || !nonEssentialFeatureEvent) {
              // Save Event
              MessagePump.Publish(new EventParams {
                                                      Instance = InFolder,
                                                      AppKey = "DorveviaService",
                                                      OccuredOn = message.TransactionTimeUTC,
                                                      Moniker = new MonikerItem { Namespace = "DorveviaServiceEvents", Nickname = message.LookupCode },
                                                      Data = message.EventModel,
                                                      LinkedObjects = relatedObjects.Any() ? relatedObjects.ToArray() : null
                                                  });
            }
          }
          else if (reader is LeReaderInfo) {
            // The third lock-reader type repeats the same rules. Changes to the feature list must
            // be made in all three blocks to keep them alike.
            if (((LeReaderInfo)reader).LockStatus == null) {
              ((LeReaderInfo)reader).LockStatus = new SchlageStatusItem();
            }

            bool nonEssentialFeatureEvent = false;
            string feature = ((SchlageEvent)message.EventModel).Feature;
            switch (feature) {
              case "Interior Push Button":
                ((LeReaderInfo)reader).LockStatus.IsIPBActive =
                    ((SchlageEvent)message.EventModel).Status ==
                    "Active";
                break;
              case "Deadbolt":
                ((LeReaderInfo)reader).LockStatus.IsDeadboltActive =
                    ((SchlageEvent)message.EventModel).Status == "Active";
                break;
              case "Request to Enter":
                ((LeReaderInfo)reader).LockStatus.IsRequesttoEnterActive =
                    ((SchlageEvent)message.EventModel).Status == "Active";
                // Only Request to Enter is gated by RecordRexEvents here too.
                nonEssentialFeatureEvent = true;
                break;
              case "Motor Stall":
                ((LeReaderInfo)reader).LockStatus.IsMotorStallActive =
                    ((SchlageEvent)message.EventModel).Status == "Active";
                break;
              case "Lock Clutch":
                ((LeReaderInfo)reader).LockStatus.IsLockClutchActive =
                    ((SchlageEvent)message.EventModel).Status == "Active";
                break;
              case "Low Battery":
                ((LeReaderInfo)reader).LockStatus.IsLowBatteryActive =
                    ((SchlageEvent)message.EventModel).Status == "Active";
                break;
              case "Critical Battery":
                ((LeReaderInfo)reader).LockStatus.IsCriticalBatteryActive =
                    ((SchlageEvent)message.EventModel).Status == "Active";
                break;
              case "Bezel Tamper":
                ((LeReaderInfo)reader).LockStatus.IsBezelTamperActive =
                    ((SchlageEvent)message.EventModel).Status == "Active";
                break;
              case "Keyswitch":
                ((LeReaderInfo)reader).LockStatus.IsKeyswitchActive =
                    ((SchlageEvent)message.EventModel).Status == "Active";
                break;
              case "RF Loss":
                ((LeReaderInfo)reader).LockStatus.IsRFLossActive =
                    ((SchlageEvent)message.EventModel).Status == "Active";
                break;
              case "Magnetic Tamper":
                ((LeReaderInfo)reader).LockStatus.IsMagneticTamperActive =
                    ((SchlageEvent)message.EventModel).Status == "Active";
                break;
            }

            // Only publish Request To Enter events if the reader is configured to do so
            if (reader.RecordRexEvents || !nonEssentialFeatureEvent) {
              // Save Event
              MessagePump.Publish(new EventParams {
                                                      Instance = InFolder,
                                                      AppKey = "DorveviaService",
                                                      OccuredOn = message.TransactionTimeUTC,
                                                      Moniker = new MonikerItem { Namespace = "DorveviaServiceEvents", Nickname = message.LookupCode },
                                                      Data = message.EventModel,
                                                      LinkedObjects = relatedObjects.Any() ? relatedObjects.ToArray() : null
                                                  });
            }
          }
        }

        // Any reader type reaching this point has its feature event handled or silently dropped.
        // No later branch sees it.
        return;
      }

      // Use-limit changes publish nothing. They only adjust the stored use count of the card's
      // active assignment.
      if (message.EventModel is UseLimitChange) {
        UseLimitChange useLimitEvent = message.EventModel as UseLimitChange;
        if (useLimitEvent == null) {
          return;
        }

        // The search is scoped to AssignedToClient only. It is not wrapped in a try, so an
        // exception from it leaves the method.
        PersonInfo person = await MessagePump.WebClient.GetPersonByActiveCardAsync(AssignedToClient, useLimitEvent.EncodedCardNumber);
        if (person != null) {
          // A null CardAssignments list yields null through ?., and no counter changes. A match
          // must expire strictly after the current clock, not after the event time. Two matches
          // make SingleOrDefault throw.
          CardAssignmentInfo cardAssignment = person.CardAssignments?.SingleOrDefault(
                                                                                       x => x.EncodedCardNumber == useLimitEvent.EncodedCardNumber &&
                                                                                            x.ExpiresOn > DateTime.UtcNow);
          if (cardAssignment != null) {
            // Worked: with OriginalUseCount 5, a CurrentUseCount of 4 gives 4 + 1 >= 5, so the
            // count is set to 5 and stored. A count of 2 gives 3 >= 5 false, so it is incremented
            // instead. A null OriginalUseCount makes the comparison false, so only a NewUseLimit
            // of 0 takes the first path.
            bool usesUpToLimit = useLimitEvent.NewUseLimit == 0 || cardAssignment.CurrentUseCount + 1 >= cardAssignment.OriginalUseCount;
            if (usesUpToLimit) {
              // At the limit the count is pinned to the original limit rather than incremented, so
              // repeated reports cannot push it past the limit. A null limit becomes 0.
              cardAssignment.CurrentUseCount = cardAssignment.OriginalUseCount.GetValueOrDefault();
              await MessagePump.WebClient.UpdateCardAssignmentAsync(cardAssignment);
            }
            else {
              // Below the limit the stored count is raised by one through its own call, not by
              // writing the cached value.
              await MessagePump.WebClient.IncrementCardUseCount(cardAssignment);
            }
          }
        }

        return;
      }

      // Extended feature status is published as a new event object, and only for one hardware type
      // and a range of feature types. Otherwise only the link list is built.
      if (message.EventModel is AcrExtendedFeatureStatus) {
        // Datum OTIS DEC Online
        AcrExtendedFeatureStatus extendedFeatureStatus = (AcrExtendedFeatureStatus)message.EventModel;

        // An unknown reader ends the method here. The extended feature model is never published
        // itself.
        DorveviaReaderInfo reader = Readers.SingleOrDefault(x => x.ControllerIndex == message.Source);
        if (reader == null) {
          return;
        }

        relatedObjects.Add(reader.AsObjectLink("Reader"));

        // The module link is optional, and its name on the new event falls back to null through
        // sio?.CommonName.
        DorveviaDownstreamInfo sio = Downstreams.SingleOrDefault(x => x.SioNumber == reader.SioNumber);
        if (sio != null) {
          relatedObjects.Add(sio.AsObjectLink("Downstream"));
        }

        // Datum Controller
        if (extendedFeatureStatus.HardwareType == (int)ExtendedHardwareType.DatumController) {
          // OTIS DEC
          if (extendedFeatureStatus.FeatureType >= (int)ExtendedFeatureType.OtisDecOnline && extendedFeatureStatus.FeatureType <= (int)ExtendedFeatureType.OtisDecOffline) {
            // The feature-type range is inclusive at both ends. Status is "Online" only when the
            // transaction code equals FeatureStatusEvent, and any other code in range reads
            // "Offline". MessageTime was already converted at the top of the method, because
            // extendedFeatureStatus is message.EventModel.
            OtisDecEvent otisDecEvent = new OtisDecEvent {
                                                             Controller = ControllerModel.CommonName,
                                                             Downstream = sio?.CommonName,
                                                             MessageTime = extendedFeatureStatus.MessageTime,
                                                             MessageTimeUTC = extendedFeatureStatus.MessageTimeUTC,
                                                             Reader = reader.CommonName,
                                                             Status = extendedFeatureStatus.TransactionCode == (int)TransactionCode.FeatureStatusEvent ? "Online" : "Offline"
                                                         };

            // The new event goes out under its own fixed nickname, not under the transaction's
            // LookupCode.
            MessagePump.Publish(new EventParams {
                                                    Instance = InFolder,
                                                    AppKey = "DorveviaService",
                                                    OccuredOn = message.TransactionTimeUTC,
                                                    Moniker = new MonikerItem { Namespace = "DorveviaServiceEvents", Nickname = "dorvevia:otisDEC" },
                                                    Data = otisDecEvent,
                                                    LinkedObjects = relatedObjects.Any() ? relatedObjects.ToArray() : null
                                                });
          }
        }
      }
      else if (message.EventModel is ReaderElevatorFloorStatus) {
        // Elevator Floor Status
        ReaderElevatorFloorStatus elevatorFloorStatus = (ReaderElevatorFloorStatus)message.EventModel;
        // Elevator floor status needs a known reader. Once one is found, the event is always
        // published, with no hardware-type check.
        DorveviaReaderInfo reader = Readers.SingleOrDefault(x => x.ControllerIndex == message.Source);
        if (reader == null) {
          return;
        }

        relatedObjects.Add(reader.AsObjectLink("Reader"));
        DorveviaDownstreamInfo sio = Downstreams.SingleOrDefault(x => x.SioNumber == reader.SioNumber);
        if (sio != null) {
          relatedObjects.Add(sio.AsObjectLink("Downstream"));
        }

        // The incoming floor model itself is filled in and published, not a copy.
        elevatorFloorStatus.Controller = ControllerModel.CommonName;
        elevatorFloorStatus.Downstream = sio?.CommonName;
        elevatorFloorStatus.Reader = reader.CommonName;

        // The floor status event uses its own fixed nickname rather than the transaction's
        // LookupCode.
        MessagePump.Publish(new EventParams {
                                                Instance = InFolder,
                                                AppKey = "DorveviaService",
                                                OccuredOn = message.TransactionTimeUTC,
                                                Moniker = new MonikerItem { Namespace = "DorveviaServiceEvents", Nickname = "dorvevia:floorStatus" },
                                                Data = elevatorFloorStatus,
                                                LinkedObjects = relatedObjects.Any() ? relatedObjects.ToArray() : null
                                            });
      }
      else if (message.EventModel is AcrExtendedFeatureStateless) {
        // Reader Extended Feature Stateless Reporting
        AcrExtendedFeatureStateless extendedFeatureStateless = (AcrExtendedFeatureStateless)message.EventModel;
        // Stateless extended features also need a known reader, and an unknown one ends the
        // method.
        DorveviaReaderInfo reader = Readers.SingleOrDefault(x => x.ControllerIndex == message.Source);
        if (reader == null) {
          return;
        }

        relatedObjects.Add(reader.AsObjectLink("Reader"));

        DorveviaDownstreamInfo sio = Downstreams.SingleOrDefault(x => x.SioNumber == reader.SioNumber);
        if (sio != null) {
          relatedObjects.Add(sio.AsObjectLink("Downstream"));
        }

        // Datum Controller
        if (extendedFeatureStateless.HardwareType == (int)ExtendedHardwareType.DatumController) {
          // OSDP Secure Channel
          if (reader is OsdpReaderInfo) {
            // Only a reader of the secure-channel type, under the matching hardware type, produces
            // an event. ExtendedFeatureStatus must hold at least five entries, because index 4 is
            // read. That entry is masked to its low three bits, so the helper receives a value
            // from 0 to 7.
            OsdpSecureChannelEvent osdpSecureChannelEventEvent = new OsdpSecureChannelEvent {
                                                                                                Controller = ControllerModel.CommonName,
                                                                                                Downstream = sio?.CommonName,
                                                                                                MessageTime = extendedFeatureStateless.MessageTime,
                                                                                                MessageTimeUTC = extendedFeatureStateless.MessageTimeUTC,
                                                                                                Reader = reader.CommonName,
                                                                                                Status = DataHelpers.GetSecureChannelStatus(extendedFeatureStateless.ExtendedFeatureStatus[4] & 0x07)
                                                                                            };

            // The secure-channel event is published under the fixed nickname
            // "dorvevia:osdpStatus", with the reader and module links gathered above.
            MessagePump.Publish(new EventParams {
                                                    Instance = InFolder,
                                                    AppKey = "DorveviaService",
                                                    OccuredOn = message.TransactionTimeUTC,
                                                    Moniker = new MonikerItem { Namespace = "DorveviaServiceEvents", Nickname = "dorvevia:osdpStatus" },
                                                    Data = osdpSecureChannelEventEvent,
                                                    LinkedObjects = relatedObjects.Any() ? relatedObjects.ToArray() : null
                                                });
          }
        }
      }
    }
  }
}
