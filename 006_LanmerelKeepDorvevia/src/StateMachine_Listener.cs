/*
 * Drains the controller's command channel and turns each published event into the matching
 * controller command. ReadFromListenerQueue loops while the channel has data and the controller is
 * connected. For each event it decodes the Base64 BSON payload, reads the event type from the
 * PublishingEventType link, and drops events not linked to this controller. A switch then finds
 * the linked reader, output, procedure, area, downstream or person in the state machine's
 * collections and calls the numbered command methods of the same class. An error in one event is
 * logged and the loop moves on; when the loop stops, the channel's writer is completed.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Lanmerel.Keep.WebApi.Model;
using MongoDB.Bson;
using Serilog;

namespace Lanmerel.Keep.Dorvevia
{
    public partial class StateMachine
    {
        /// <summary>
        /// Acts as the consumer of CommandListenerCollection and returns only when the channel is
        /// completed, Token is cancelled or IsDisconnected becomes true.
        /// </summary>
        private async Task ReadFromListenerQueue()
        {
            // The outer try catches only cancellation raised while waiting, so a cancelled Token
            // ends the loop quietly and still reaches the writer completion at the end.
            try
            {
                // WaitToReadAsync returns false once the writer is completed and no items remain.
                // IsDisconnected is checked only after a wait succeeds, so a disconnect is noticed
                // when the next event arrives, and that event is left unread.
                while (await CommandListenerCollection.Reader.WaitToReadAsync(Token) && !IsDisconnected)
                {
                    // Each event has its own try, so one bad payload or failed command is logged
                    // and the loop continues with the next event.
                    try
                    {
                        // TryRead can fail after WaitToReadAsync reported data if another reader
                        // took the item first; the loop then simply waits again.
                        if (!CommandListenerCollection.Reader.TryRead(out var e))
                            continue;

                        // Events without a payload are dropped before any link checks, even for
                        // event types whose handlers never read the payload.
                        if (string.IsNullOrEmpty(e.EventDataBsonBase64)) continue;
                        // data is the decoded payload document; handlers read optional fields with
                        // GetValue defaults and required ones with the indexer.
                        var data = DataHelpers.BsonBase64ToBsonDocument(e.EventDataBsonBase64);

                        // Single throws when there is no PublishingEventType link or more than
                        // one; the per-event catch logs that and the event is skipped.
                        var eventType = e.ObjectLinks.Single(x => x.Relation == "PublishingEventType").CommonName;
                        // link is the object link pointing at this controller's key;
                        // SingleOrDefault also throws if the same controller is linked twice.
                        var link = e.ObjectLinks?.SingleOrDefault(x => x.LinkedObjectKey == ControllerModel.Key);

                        // Events not linked to this controller are ignored, except the person-wide
                        // free APB pass, which is handled whether or not it links this controller.
                        // Example: an Unlock Reader event linked only to another controller stops
                        // here.
                        if (link == null && eventType != "One Free APB Pass for a person")
                            continue;

                        // The switch is the last statement of the loop body, so break and continue
                        // inside it both end the current event and go on to the next one.
                        switch (eventType)
                        {
                            case "Push Controller's Database":
                                // A rebuild starts only when none is in progress; RebuildMode is
                                // set to Preparing before the reboot call, so a repeated push
                                // event during the rebuild is ignored.
                                if (RebuildMode == RebuildModes.None)
                                {
                                    RebuildMode = RebuildModes.Preparing;
                                    RebootBoard301();
                                }

                                break;

                            case "Clear And Reload All Cards":
                                await ReloadAllCards(false);
                                break;

                            case "Lock Down Reader":
                                {
                                    // Reader commands share this pattern: take the single Reader
                                    // link, find the reader with that key in Readers, and do
                                    // nothing if either is missing.
                                    var readerLink = e.ObjectLinks?.SingleOrDefault(x => x.Relation == "Reader");
                                    if (readerLink == null) break;

                                    var reader = Readers.SingleOrDefault(x => x.Key == readerLink.LinkedObjectKey);
                                    if (reader != null)
                                        await ACRMode308(reader, DorveviaReaderAccessMethods.LockedSecure, null);
                                }
                                break;

                            case "Unlock Reader":
                                {
                                    var readerLink = e.ObjectLinks?.SingleOrDefault(x => x.Relation == "Reader");
                                    if (readerLink == null) break;

                                    var reader = Readers.SingleOrDefault(x => x.Key == readerLink.LinkedObjectKey);
                                    if (reader != null)
                                        await ACRMode308(reader, DorveviaReaderAccessMethods.Unlocked, null);
                                }
                                break;

                            case "Online Mode":
                                {
                                    var readerLink = e.ObjectLinks?.SingleOrDefault(x => x.Relation == "Reader");
                                    if (readerLink == null) break;

                                    var reader = Readers.SingleOrDefault(x => x.Key == readerLink.LinkedObjectKey);

                                    if (reader != null)
                                    {
                                        // A Mode field in the payload overrides the reader's
                                        // stored access method; without it the reader's current
                                        // DorveviaReaderAccessMethod is sent. AsInt32 throws for a
                                        // non-integer Mode, which ends this event through the
                                        // logged catch.
                                        var accessMethod = (DorveviaReaderAccessMethods)data.GetValue("Mode", BsonValue.Create((int)reader.DorveviaReaderAccessMethod)).AsInt32;
                                        await ACRMode308(reader, accessMethod, null);
                                    }
                                }

                                break;

                            case "Reset Reader":
                                {
                                    var readerLink = e.ObjectLinks?.SingleOrDefault(x => x.Relation == "Reader");
                                    if (readerLink == null) break;

                                    var reader = Readers.SingleOrDefault(x => x.Key == readerLink.LinkedObjectKey);
                                    if (reader == null) break;

                                    // Reset first sends the temporary-mode call with only the
                                    // reader, then sends the reader's stored access method through
                                    // ACRMode308, before walking the schedule-driven modes below.
                                    await TemporaryACRMode334(reader);
                                    await ACRMode308(reader, reader.DorveviaReaderAccessMethod, null);

                                    // For each procedure linked to the reader as ReaderMode, every
                                    // trigger linked to that procedure whose Schedule is currently
                                    // active gets a TimeZoneControl314 call.
                                    var proceduresLinks = reader.ObjectLinks.Where(x => x.Relation == "ReaderMode");

                                    foreach(var proceduresLink in proceduresLinks)
                                    {
                                        try
                                        {
                                            var procedure = Procedures.SingleOrDefault(x => x.Key == proceduresLink.LinkedObjectKey);
                                            if (procedure != null)
                                            {
                                                // A trigger matches when any of its links points at
                                                // the procedure key; a trigger with null ObjectLinks
                                                // counts as not matching.
                                                var triggers = Triggers.Where(x => x.ObjectLinks?.Any(j => j.LinkedObjectKey == procedure.Key) ?? false);
                                                foreach (var trigger in triggers)
                                                {
                                                    // SingleOrDefault throws if a trigger has two
                                                    // Schedule links; the inner catch prints and
                                                    // rethrows it, so the remaining procedures for this
                                                    // reader are skipped and the per-event catch logs
                                                    // it.
                                                    var scheduleLink = trigger.ObjectLinks.SingleOrDefault(x => x.Relation == "Schedule");
                                                    if (scheduleLink != null)
                                                    {
                                                        var schedule = Schedules.SingleOrDefault(x => x.Key == scheduleLink.LinkedObjectKey);
                                                        // The bound check keeps a schedule whose Index lies
                                                        // past the end of ActiveSchedules from throwing, and
                                                        // only schedules flagged true are sent. Example:
                                                        // Index 4 with a 3-element array is skipped.
                                                        if (schedule != null && schedule.Index < ActiveSchedules.Length && ActiveSchedules[schedule.Index])
                                                        {
                                                            await TimeZoneControl314(schedule, 6);
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                        catch (Exception exception)
                                        {
                                            // Printing then rethrowing puts the error on the
                                            // console and also in the Serilog entry written by the
                                            // per-event catch.
                                            Console.WriteLine(exception);
                                            throw;
                                        }
                                    }
                                }
                                break;

                            case "Pulse Reader":
                                {
                                    var readerLink = e.ObjectLinks?.SingleOrDefault(x => x.Relation == "Reader");
                                    if (readerLink == null) break;

                                    var reader = Readers.SingleOrDefault(x => x.Key == readerLink.LinkedObjectKey);
                                    if (reader != null)
                                    {
                                        // Ad400ReaderInfo readers are pulsed through the
                                        // temporary-mode call with 5 and the reader's
                                        // NormalGrantAccessTime instead of a momentary unlock.
                                        if (reader is Ad400ReaderInfo)
                                        {
                                            await TemporaryACRMode334Seconds(reader, 5, reader.NormalGrantAccessTime);
                                        }
                                        else
                                        {
                                            if (reader.ElevatorType != DorveviaElevatorType.None)
                                            {
                                                // Floor defaults to 0 when absent, and
                                                // AsNullableInt32 turns a BSON null into null, which
                                                // also becomes 0; so a missing or null floor pulses
                                                // floor 0.
                                                var floor = data.GetValue("Floor", BsonValue.Create(0)).AsNullableInt32;
                                                await MomentaryUnlock311(reader, floor ?? 0);
                                            }
                                            else await MomentaryUnlock311(reader);
                                        }
                                    }

                                    break;
                                }

                            case "Simulate Card Read":
                                {
                                        var readerLink = e.ObjectLinks?.SingleOrDefault(x => x.Relation == "Reader");
                                        if (readerLink == null) break;

                                        // ObjectLinks is non-null here, because the event type
                                        // lookup above already read it without a null check.
                                        var cardFormatLink = e.ObjectLinks.SingleOrDefault(x => x.Relation == "CardFormat");

                                        if (cardFormatLink != null)
                                        {
                                            // The indexer throws when FacilityCode or
                                            // EncodedCardNumber is missing entirely, which is
                                            // logged as an error; a field present but null just
                                            // skips the simulation.
                                            if (!data["FacilityCode"].IsBsonNull && !data["EncodedCardNumber"].IsBsonNull)
                                            {
                                                var reader = Readers.SingleOrDefault(x => x.Key == readerLink.LinkedObjectKey);
                                                // The card format is identified by its position in
                                                // CardFormats, and that index is passed on together
                                                // with the format.
                                                var cardFormatIndex = CardFormats.FindIndex(x => x.CardFormatInfo.Key == cardFormatLink.LinkedObjectKey);

                                                // A reader or card format unknown to this controller
                                                // drops the event.
                                                if (reader == null || cardFormatIndex == -1) continue;

                                                var cardFormat = CardFormats[cardFormatIndex];
                                                // number stays -1 when EncodedCardNumber has any
                                                // other BSON type, such as a double. A string that
                                                // fails to parse gives 0, because Int64.TryParse
                                                // writes 0 on failure. Example: "12345" gives 12345,
                                                // "12a" gives 0, Int32 77 gives 77.
                                                var number = -1L;

                                                if (data["EncodedCardNumber"].IsString) Int64.TryParse(data["EncodedCardNumber"].AsString, out number);
                                                else if (data["EncodedCardNumber"].IsInt64) number = data["EncodedCardNumber"].AsInt64;
                                                else if (data["EncodedCardNumber"].IsInt32) number = data["EncodedCardNumber"].AsInt32;

                                                // FacilityCode must be a BSON Int32; AsInt32 throws
                                                // for other types and the event is logged instead of
                                                // simulated.
                                                await SimulateCardRead331(reader, null, cardFormatIndex, cardFormat.CardFormatInfo, data["FacilityCode"].AsInt32, number);
                                            }
                                        }
                                    }
                                break;

                            case "Command Output":
                                {
                                        var outputLink = e.ObjectLinks?.SingleOrDefault(x => x.Relation == "Output");
                                        if (outputLink == null) break;

                                        var output = Outputs.SingleOrDefault(x => x.Key == outputLink.LinkedObjectKey);
                                        // An output not found in Outputs drops the event.
                                        if (output == null) continue;

                                        // The indexer throws if Command is missing, and AsString
                                        // throws if it is not a string; an unrecognised command
                                        // string does nothing.
                                        if (!data["Command"].IsBsonNull)
                                        {
                                            switch (data["Command"].AsString)
                                            {
                                                // The case labels map the command names to the
                                                // values 1 to 4 passed to ControlPointCmd307, in the
                                                // order deactivate, activate, pulse, repeated pulse.
                                                case "Deactivate":
                                                    await ControlPointCmd307(output, 1);
                                                    break;
                                                case "Activate":
                                                    await ControlPointCmd307(output, 2);
                                                    break;
                                                case "Pulse":
                                                    {
                                                        // Duration defaults to 0 when missing.
                                                        var pulseTime = data.GetValue("Duration", BsonValue.Create(0)).AsInt32;
                                                        await ControlPointCmd307(output, 3, pulseTime);
                                                    }
                                                break;
                                                case "Repeated Pulse":
                                                {
                                                    // Each timing value defaults to 0 when missing; a
                                                    // present non-integer value throws in AsInt32 and
                                                    // the event is logged.
                                                    var onDuration = data.GetValue("OnDuration", BsonValue.Create(0)).AsInt32;
                                                    var offDuration = data.GetValue("OffDuration", BsonValue.Create(0)).AsInt32;
                                                    var repeatCount = data.GetValue("RepeatCount", BsonValue.Create(0)).AsInt32;
                                                    await ControlPointCmd307(output, 4, onDuration, offDuration, repeatCount);
                                                }
                                                break;
                                            }
                                        }

                                        break;
                                }

                            case "Update Controller Firmware":
                                // IsUpdatingFirmware blocks a second controller download; it is
                                // set only when SCPFirmwareDownload206 reports success, so a
                                // download that did not start can be requested again.
                                if (IsUpdatingFirmware) break;

                                if (await SCPFirmwareDownload206()) IsUpdatingFirmware = true;
                                break;

                            case "Update Downstream Firmware":
                                {
                                        var downstramLink = e.ObjectLinks?.SingleOrDefault(x => x.Relation == "Downstream");
                                        if (downstramLink == null) break;

                                        var downstream = Downstreams.SingleOrDefault(x => x.Key == downstramLink.LinkedObjectKey);
                                        if (downstream != null)
                                        {
                                            // Series3 counts as true only when it is a BSON
                                            // boolean true; any other type counts as false.
                                            // Example: Series3 = 1 gives false.
                                            var isSeries3 = data.GetValue("Series3", BsonValue.Create(false));
                                            await SIOFirmwareDownload328(downstream, isSeries3.IsBoolean && isSeries3.AsBoolean);
                                        }
                                    }
                                break;

                            case "Activate Procedure":
                                {
                                        var procedureLink = e.ObjectLinks?.SingleOrDefault(x => x.Relation == "Procedure");
                                        if (procedureLink == null) break;

                                        var procedure = Procedures.SingleOrDefault(x => x.Key == procedureLink.LinkedObjectKey);
                                        // Procedures are addressed on the controller by
                                        // ControllerIndex, not by key; true here activates and the
                                        // stop case below passes false.
                                        if (procedure != null) await ProcedureControl312(procedure.ControllerIndex, true);
                                    }
                                break;

                            case "Stop a Paused Procedure":
                                {
                                        var procedureLink = e.ObjectLinks?.SingleOrDefault(x => x.Relation == "Procedure");
                                        if (procedureLink == null) break;

                                        var procedure = Procedures.SingleOrDefault(x => x.Key == procedureLink.LinkedObjectKey);
                                        if (procedure != null) await ProcedureControl312(procedure.ControllerIndex, false);
                                    }
                                break;

                            case "Start Linking Mode":
                                {
                                        var readerLink = e.ObjectLinks?.SingleOrDefault(x => x.Relation == "Reader");
                                        if (readerLink == null) break;

                                        var reader = Readers.SingleOrDefault(x => x.Key == readerLink.LinkedObjectKey);
                                        // Start passes true and the abort case below passes false
                                        // to the same linking-mode call.
                                        if (reader != null) await AcrModeLinking308(reader, true);
                                    }
                                break;

                            case "Abort Linking Mode":
                                {
                                        var readerLink = e.ObjectLinks?.SingleOrDefault(x => x.Relation == "Reader");
                                        if (readerLink == null) break;

                                        var reader = Readers.SingleOrDefault(x => x.Key == readerLink.LinkedObjectKey);
                                        if (reader != null) await AcrModeLinking308(reader, false);
                                    }
                                break;

                            case "Update Reader Firmware":
                                {
                                        var readerLink = e.ObjectLinks?.SingleOrDefault(x => x.Relation == "Reader");
                                        if (readerLink == null) break;

                                        var reader = Readers.SingleOrDefault(x => x.Key == readerLink.LinkedObjectKey);
                                        if (reader != null) await ReaderFirmwareDownload336(reader);
                                    }
                                break;

                            case "Get Hardware Status":
                                await PublishHardwareStatus();
                                break;

                            // Uses the overload with no area or card, unlike the area and person
                            // cases below.
                            case "One Free Anti-Passback":
                                await ApbExemption3319();
                                break;

                            case "One Free APB at Area":
                                {
                                        var areaLink = e.ObjectLinks?.SingleOrDefault(x => x.Relation == "LocalArea");
                                        // Only the area link is required here; the Person link
                                        // decides below whether the pass is area-wide or per card.
                                        var personLink = e.ObjectLinks?.SingleOrDefault(x => x.Relation == "Person");
                                        if (areaLink == null) break;

                                        var localArea = LocalAreas.SingleOrDefault(x => x.Key == areaLink.LinkedObjectKey);
                                        if (localArea != null)
                                        {
                                            // Without a person link the exemption is applied to
                                            // the whole area.
                                            if (personLink == null) await ApbExemption3319(localArea);
                                            else
                                            {
                                                // The person is fetched through the web client from
                                                // the event's connected objects; Single throws
                                                // unless exactly one object comes back, and a result
                                                // that is not a PersonInfo is treated as no person.
                                                var personModel = (await MessagePump.WebClient.GetConnectedObjectsAsync(e, "Person")).Single() as PersonInfo;
                                                if (personModel != null)
                                                {
                                                    var cardAssignments = await MessagePump.WebClient.GetCardAssignmentsForPersonAsync(personModel);

                                                    foreach (var cardAssignment in cardAssignments)
                                                    {
                                                        // Only card assignments expiring after the current
                                                        // UTC time get an exemption, one call per card.
                                                        // Example: two cards, one expired yesterday, give
                                                        // one call.
                                                        if (cardAssignment.ExpiresOn > DateTime.UtcNow)
                                                        {
                                                            await ApbExemption3319(localArea, cardAssignment.EncodedCardNumber, personModel);
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                break;

                            case "One Free APB Pass for a person at a designated area":
                                {
                                        var areaLink = e.ObjectLinks?.SingleOrDefault(x => x.Relation == "LocalArea");
                                        var personLink = e.ObjectLinks?.SingleOrDefault(x => x.Relation == "Person");

                                        // Both links are required here, unlike One Free APB at
                                        // Area where the person is optional.
                                        if (areaLink == null || personLink == null) break;
                                        var localArea = LocalAreas.SingleOrDefault(x => x.Key == areaLink.LinkedObjectKey);

                                        if (localArea != null)
                                        {
                                            var personModel = (await MessagePump.WebClient.GetConnectedObjectsAsync(e, "Person")).Single() as PersonInfo;

                                            if (personModel != null)
                                            {
                                                var cardAssignments = await MessagePump.WebClient.GetCardAssignmentsForPersonAsync(personModel);
                                                foreach (var cardAssignment in cardAssignments)
                                                {
                                                    if (cardAssignment.ExpiresOn > DateTime.UtcNow)
                                                    {
                                                        await ApbExemption3319(localArea, cardAssignment.EncodedCardNumber, personModel);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                break;

                            case "Send Host Response":
                                {
                                        var readerLink = e.ObjectLinks?.SingleOrDefault(x => x.Relation == "Reader");
                                        // EncodedCardNumber defaults to the Int32 -1, which the
                                        // check below treats as no card given.
                                        var cardNumber = data.GetValue("EncodedCardNumber", BsonValue.Create(-1));
                                        // Grant defaults to false, so an event without Grant is
                                        // sent with grant false; a non-boolean Grant throws and is
                                        // logged.
                                        var grant = data.GetValue("Grant", BsonValue.Create(false)).AsBoolean;

                                        if (readerLink != null && cardNumber != -1)
                                        {
                                            var reader = Readers.SingleOrDefault(x => x.Key == readerLink.LinkedObjectKey);
                                            if (reader != null)
                                            {
                                                // The credential number accepts Int32 or Int64; any
                                                // other type, such as a string, is sent as -1. The
                                                // state machine itself is passed as the first
                                                // argument.
                                                await SendHostResponse329(this, reader, grant, credentialNumber: cardNumber.IsInt32 ? cardNumber.AsInt32 : cardNumber.IsInt64 ? cardNumber.AsInt64 : -1);
                                            }
                                        }
                                    }
                                break;

                            case "One Free APB Pass for a person":
                                {
                                        // This case is reached even without a link to this
                                        // controller, so each state machine receiving it fetches
                                        // the person and sends a pass for each unexpired card,
                                        // with no area.
                                        var person = (await MessagePump.WebClient.GetConnectedObjectsAsync(e, "Person")).Single() as PersonInfo;
                                        if (person == null) break;

                                        var cardAssignments = await MessagePump.WebClient.GetCardAssignmentsForPersonAsync(person);
                                        foreach (var cardAssignment in cardAssignments)
                                        {
                                            if (cardAssignment.ExpiresOn > DateTime.UtcNow)
                                            { 
                                                await ApbExemption3319(cardAssignment.EncodedCardNumber, person);
                                            }
                                        }
                                    }
                                break;

                            case "Set Occupancy for an area":
                                {
                                        var areaToReset = e.ObjectLinks?.SingleOrDefault(x => x.Relation == "LocalArea");
                                        if (areaToReset == null) break;

                                        var localArea = LocalAreas.SingleOrDefault(x => x.Key == areaToReset.LinkedObjectKey);
                                        if (localArea != null)
                                        {
                                            // Count defaults to 0, so an event without Count sets
                                            // the area's count to 0; null or negative values are
                                            // ignored. Example: Count -1 skips, Count 12 sends 12,
                                            // Count "5" throws in AsInt32 and is logged.
                                            var count = data.GetValue("Count", 0);
                                            if (count.IsBsonNull || (count.IsInt32 && count.AsInt32 <= -1)) continue;

                                            await ModifyAccessArea322(localArea, newCount: count.AsInt32);
                                        }
                                    }
                                break;

                            case "Install or Update Add-on Package":
                                {
                                        // Add-on packages are handled only for Ep4502Info and
                                        // Lp4502Info controllers, and not while IsUpdatingFirmware
                                        // is set.
                                        if (!(controllerModel is Ep4502Info || controllerModel is Lp4502Info) || IsUpdatingFirmware) continue;
                                        var packageValue = data.GetValue("PackageName", string.Empty);
                                        if (packageValue.IsBsonNull || !packageValue.IsString || string.IsNullOrWhiteSpace(packageValue.AsString)) continue;
                                        // Example: PackageName "Foo" downloads "Foo-Package.crc".
                                        var packageName = packageValue.AsString + "-Package.crc";

                                        // IsUpdatingFirmware takes the download result, so it
                                        // stays false when the download does not start.
                                        IsUpdatingFirmware = await ScpDownloadPackage206(packageName, true);
                                    }
                                break;

                            case "Remove Add-on Package":
                                {
                                        if (!(controllerModel is Ep4502Info || controllerModel is Lp4502Info) || IsUpdatingFirmware) continue;
                                        var packageValue = data.GetValue("PackageName", string.Empty);
                                        if (packageValue.IsBsonNull || !packageValue.IsString || string.IsNullOrWhiteSpace(packageValue.AsString)) continue;
                                        // Removal uses the same download call with the
                                        // -Removal.crc suffix and false as the second argument.
                                        // Example: "Foo" becomes "Foo-Removal.crc".
                                        var packageName = packageValue.AsString + "-Removal.crc";

                                        IsUpdatingFirmware = await ScpDownloadPackage206(packageName, false);
                                    }
                                break;

                            case "Simulate Key Press":
                                {
                                        // Keys must be a non-blank string; it is passed unchanged
                                        // to HostSimulatedKeyPress339 as the key sequence.
                                        var keys = data.GetValue("Keys", string.Empty);
                                        if (keys.IsBsonNull || !keys.IsString || string.IsNullOrWhiteSpace(keys.AsString)) continue;

                                        var readerLink = e.ObjectLinks?.SingleOrDefault(x => x.Relation == "Reader");
                                        if (readerLink == null) continue;

                                        var reader = Readers.SingleOrDefault(x => x.Key == readerLink.LinkedObjectKey);
                                        if (reader == null) break;

                                        await HostSimulatedKeyPress339(keys.AsString, reader);
                                    }
                                break;

                            case "Clear KONE DOP Global Mask":
                                // true clears the DOP global mask and the next case passes false
                                // for the COP mask.
                                await ClearKoneMasks(true);
                                break;

                            case "Clear KONE COP Global Mask":
                                await ClearKoneMasks(false);
                                break;

                            case "Set KONE Mask Configuration":
                                {
                                        try
                                        {
                                            // The payload is deserialized as a whole into the mask
                                            // configuration; any error here is swallowed by the
                                            // empty catch and not logged.
                                            var configuration = MongoDB.Bson.Serialization.BsonSerializer.Deserialize<Lanmerel.Keep.Dorvevia.Models.KoneGlobalMaskConfiguration>(data);
                                            await KoneElevatorFloorConfig(configuration);
                                        }
                                        catch { }
                                    }
                                break;
                            case "Send OSDP Passthrough command":
                                {
                                        var readerLink = e.ObjectLinks?.SingleOrDefault(x => x.Relation == "Reader");
                                        if (readerLink == null) continue;

                                        // Only OSDP readers qualify; a reader of another type with
                                        // the matching key is treated as not found.
                                        var reader = Readers.SingleOrDefault(x => x.Key == readerLink.LinkedObjectKey && x is OsdpReaderInfo);
                                        if (reader == null) break;

                                        try
                                        {
                                            // The whole payload becomes the passthrough command;
                                            // deserialization or send errors are swallowed by the
                                            // empty catch and not logged.
                                            var command = MongoDB.Bson.Serialization.BsonSerializer.Deserialize<Lanmerel.Keep.Dorvevia.Models.OsdpPassthroughCommand>(data);
                                            await OsdpPassthrough337(reader, command);
                                        }
                                        catch { }
                                    }
                                break;

                            case "Set Temporary Reader Mode":
                                {
                                        var readerLink = e.ObjectLinks?.SingleOrDefault(x => x.Relation == "Reader");
                                        if (readerLink == null) continue;

                                        var reader = Readers.SingleOrDefault(x => x.Key == readerLink.LinkedObjectKey);
                                        if (reader is not null)
                                        {
                                            try
                                            {
                                                var command = MongoDB.Bson.Serialization.BsonSerializer.Deserialize<Lanmerel.Keep.Dorvevia.Models.TemporaryReaderModeCommand>(data);

                                                // Duration runs from now to EndDate in minutes; the
                                                // mode string must parse to a
                                                // DorveviaReaderAccessMethods value and the duration
                                                // must lie above 0 and at most 16383, otherwise
                                                // nothing is sent. Example: an EndDate 90.4 minutes
                                                // away sends 90; a past EndDate sends nothing.
                                                var durationInMinutes = command.EndDate.Subtract(DateTime.UtcNow).TotalMinutes;
                                                if (Enum.TryParse<DorveviaReaderAccessMethods>(command.Mode, out var mode) && durationInMinutes is > 0 and <= 16383)
                                                {
                                                    // Rounding happens after the range check, so a
                                                    // duration of 0.3 minutes passes and is sent as 0.
                                                    await TemporaryACRMode334(reader, (int)mode, (int)Math.Round(durationInMinutes));
                                                }
                                            }
                                            catch { }
                                        }

                                        break;
                                    }
                        }
                    }
                    catch (OperationCanceledException) { }
                    catch (Exception e)
                    {
                        // Errors from one event are logged with the client's common name and the
                        // controller's MAC address, then the loop waits for the next event.
                        Log.Error(e, "{instance}/{macAddress} Exception in ReadFromListenerQueue", AssignedToClient?.CommonName, MacAddress);
                    }
                }
            }
            catch (OperationCanceledException) { }
            // Runs after the loop ends normally or by cancellation, so once this consumer stops,
            // the channel accepts no further commands.
            CommandListenerCollection.Writer.Complete();
        }
    }
}
