using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.WebApi.Wrapper;
using MongoDB.Bson;
using MongoDB.Bson.Serialization;
using Serilog;

namespace Lanmerel.Keep.Dorvevia
{
    /// <summary>
    /// Applies the server's changes (the Object Modified feed and the card batch events that
    /// ReadChangesQueueAsync queues) to the controller through the numbered command methods.
    /// </summary>
    public partial class StateMachine
    {
        /// <summary>
        /// Reads ChangesCollection until the machine stops; one change that fails is logged and skipped.
        /// </summary>
        private async Task ReadChangesQueue()
        {
            while (await ChangesCollection.Reader.WaitToReadAsync(Token) && !IsDisconnected)
            {
                if (!ChangesCollection.Reader.TryRead(out var change)) continue;
                try
                {
                    await ApplyChange(change);
                }
                catch (Exception e)
                {
                    Log.Error(e, "{instance}/{macAddress} Error applying change {key}", AssignedToClient?.CommonName, MacAddress, change?.Key);
                }
            }
        }

        private async Task ApplyChange(EventMessageData change)
        {
            if (AssignedToClient != null && InstanceSettingsDictionary.TryGetValue(AssignedToClient.Key, out var settings))
                InstanceSettings = settings;

            // A finished mass card update or batch person add is applied as a full card reload.
            if ((MessagePump.MassCardUpdateEvent != null && change.EventTypeKey == MessagePump.MassCardUpdateEvent.Key) ||
                (MessagePump.BatchPersonAddCompleteEvent != null && change.EventTypeKey == MessagePump.BatchPersonAddCompleteEvent.Key))
            {
                await ReloadAllCards();
                return;
            }

            if (string.IsNullOrEmpty(change.EventDataBsonBase64)) return;
            var data = DataHelpers.BsonBase64ToBsonDocument(change.EventDataBsonBase64);
            var types = data.GetValue("Types", new BsonArray()).AsBsonArray.Select(x => x.IsString ? x.AsString : string.Empty).ToList();
            var action = data.GetValue("Action", BsonString.Empty).ToString();
            var isDelete = action == "DELETE";
            var after = data.GetValue("AfterData", BsonNull.Value);
            var before = data.GetValue("BeforeData", BsonNull.Value);
            var document = (after.IsBsonDocument ? after : before).IsBsonDocument ? (after.IsBsonDocument ? after : before).AsBsonDocument : null;
            if (document == null) return;

            // Commands sent for a change carry its time, so the controller's LastUpdatedOn follows it.
            DateTime? lastUpdatedOn = change.OccurredOn;

            if (types.Any(t => readerTypes.Contains(t) || readerTypes.Contains(t + "Info")))
            {
                var reader = document.ToDorveviaReaderInfo();
                if (reader.ControllerKey != ControllerModel.Key) return;
                Readers.RemoveAll(x => x.Key == reader.Key);
                if (isDelete) return;
                Readers.Add(reader);
                await PushReader(reader, reader.DorveviaReaderAccessMethod == DorveviaReaderAccessMethods.Online, lastUpdatedOn);
            }
            else if (types.Contains("DorveviaInput"))
            {
                var input = document.ToDorveviaInputInfo();
                if (input.ControllerKey != ControllerModel.Key) return;
                Inputs.RemoveAll(x => x.Key == input.Key);
                if (isDelete) return;
                Inputs.Add(input);
                // Inputs of a reader are sent with the reader; the others are monitor points too.
                var kind = input.ObjectLinks?.Any(x => x.Relation == "Reader") == true ? "dc" : "aux";
                await Inputs110(input, kind, lastUpdatedOn);
                if (kind == "aux") await MonitorPointConfig113(input, lastUpdatedOn);
            }
            else if (types.Contains("DorveviaOutput"))
            {
                var output = document.ToDorveviaOutputInfo();
                if (output.ControllerKey != ControllerModel.Key) return;
                Outputs.RemoveAll(x => x.Key == output.Key);
                if (isDelete) return;
                Outputs.Add(output);
                await Outputs111(output, lastUpdatedOn);
                await ControlPointConfig114(output, lastUpdatedOn);
            }
            else if (types.Any(t => downstreamTypes.Contains(t)))
            {
                var downstream = document.ToDorveviaDownstreamInfo();
                if (downstream == null || !(downstream.ObjectLinks?.Any(IsLinkedToController) ?? false)) return;
                Downstreams.RemoveAll(x => x.Key == downstream.Key);
                if (isDelete)
                {
                    await SIOPanelsCmd109(downstream, 0, lastUpdatedOn);
                    return;
                }
                Downstreams.Add(downstream);
                await SIONetworkConfiguration128(downstream, lastUpdatedOn);
                await SIOPanelsCmd109(downstream, 1, lastUpdatedOn);
            }
            else if (types.Any(t => controllerTypes.Contains(t)))
            {
                var controller = document.ToControllerInfo();
                if (controller == null || controller.Key != ControllerModel.Key || isDelete) return;
                controller.Status = ControllerModel.Status;
                ControllerModel = controller;
                TimeZoneHelper = DataHelpers.GetTimeZoneHelper(controller.TimeZone);
                await DaylightSavingsTimeConfig1116(DateTime.Now.Year, lastUpdatedOn);
                await SetTime302(false);
            }
            else if (types.Contains("AccessLevel") && !types.Contains("Person"))
            {
                var accessLevel = document.ToAccessLevelInfo();
                var usedOwnReaders = AccessLevels.RemoveAll(x => x.Key == accessLevel.Key) > 0;
                if (isDelete)
                {
                    // An empty level of the same number clears it on the controller.
                    await AccessLevels116(new AccessLevelInfo { Index = accessLevel.Index, CommonName = accessLevel.CommonName, AccessLevelEntries = new AccessLevelEntryItem[0], ElevatorAccessLevelEntries = new AccessLevelElevatorEntryItem[0] },
                        Readers, Schedules, ElevatorAccessLevels, lastUpdatedOn);
                    return;
                }
                if (UsesOwnReaders(accessLevel)) AccessLevels.Add(accessLevel);
                await AccessLevels116(accessLevel, Readers, Schedules, ElevatorAccessLevels, lastUpdatedOn);
                // A level that comes to use this controller's readers brings its holders' cards.
                if (!usedOwnReaders && UsesOwnReaders(accessLevel))
                    await UpdateCards((await MessagePump.WebClient.GetCardAssignmentsForControllerAsync(ControllerModel)).Where(x => x.AccessLevels.Contains(accessLevel.Key)).Select(x => x.CardAssignment.EncodedCardNumber).ToList(), lastUpdatedOn);
            }
            else if (types.Contains("ElevatorAccessLevel"))
            {
                var elevatorAccessLevel = document.ToElevatorAccessLevelInfo();
                ElevatorAccessLevels.RemoveAll(x => x.Key == elevatorAccessLevel.Key);
                if (isDelete) return;
                ElevatorAccessLevels.Add(elevatorAccessLevel);
                await ElevatorAccessLevelConfig502(elevatorAccessLevel, Schedules, lastUpdatedOn);
            }
            else if (types.Contains("Schedule"))
            {
                var schedule = BsonSerializer.Deserialize<ScheduleInfo>(document);
                Schedules.RemoveAll(x => x.Key == schedule.Key);
                if (isDelete) return;
                Schedules.Add(schedule);
                await TimeZones1103(schedule, Holidays, lastUpdatedOn);
            }
            else if (types.Contains("Holiday"))
            {
                // Schedules carry the holiday types, so all of them are sent again.
                var holiday = BsonSerializer.Deserialize<HolidayInfo>(document);
                Holidays.RemoveAll(x => x.Key == holiday.Key);
                if (!isDelete) Holidays.Add(holiday);
                Holidays = Holidays.OrderBy(x => x.Key).ToList();
                await Holidays1104(Holidays);
                foreach (var schedule in Schedules)
                    await TimeZones1103(schedule, Holidays, lastUpdatedOn);
            }
            else if (types.Contains("HolidayDay"))
            {
                var holidayDay = document.ToHolidayDayInfo();
                if (isDelete) holidayDay.HolidayExceptionType = 0;
                await HolidaysV21104(holidayDay);
            }
            else if (types.Contains("LocalArea"))
            {
                var area = document.ToLocalAreaInfo();
                if (!(area.ObjectLinks?.Any(IsLinkedToController) ?? false)) return;
                LocalAreas.RemoveAll(x => x.Key == area.Key);
                if (isDelete) return;
                LocalAreas.Add(area);
                await ConfigureAccessArea1121(area, lastUpdatedOn);
            }
            else if (types.Contains("HgProcedure"))
            {
                var procedure = document.ToHgProcedureInfo();
                if (!(procedure.ObjectLinks?.Any(IsControllerLink) ?? false)) return;
                Procedures.RemoveAll(x => x.Key == procedure.Key);
                if (!isDelete) Procedures.Add(procedure);
                await ActionSpecification118(procedure.ControllerIndex, procedure.Actions, isDelete, lastUpdatedOn);
            }
            else if (types.Contains("CardFormat") || types.Contains("ControllerCardFormat"))
            {
                await UpdateCardFormats(lastUpdatedOn);
            }
            else if (types.Contains("Person") || types.Contains("CardAssignment"))
            {
                var cardNumbers = !types.Contains("CardAssignment")
                    ? (document.ToPersonInfo()?.CardAssignments ?? new CardAssignmentInfo[0]).Select(x => x.EncodedCardNumber).ToList()
                    : new List<long> { document.ToCardAssignmentInfo().EncodedCardNumber };
                await UpdateCards(cardNumbers, lastUpdatedOn);
            }
        }

        /// <summary>
        /// Sends the given cards as the server now grants them on this controller; a card the
        /// controller no longer lists is deleted.
        /// </summary>
        private async Task UpdateCards(List<long> cardNumbers, DateTime? lastUpdatedOn)
        {
            if (!cardNumbers.Any()) return;
            var cards = (await MessagePump.WebClient.GetCardAssignmentsForControllerAsync(ControllerModel)).ToList();
            var accessLevels = AccessLevels.Where(UsesOwnReaders).ToList();
            foreach (var cardNumber in cardNumbers)
            {
                var card = cards.FirstOrDefault(x => x.CardAssignment?.EncodedCardNumber == cardNumber);
                if (card != null)
                    await AddModCard7304(card, accessLevels, lastUpdatedOn, isModification: true);
                else
                    await DeleteCard3305(cardNumber, lastUpdatedOn);
            }
        }
    }
}
