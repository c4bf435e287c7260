using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Dorvevia.ScpdNet.Wrapper;
using Lanmerel.Keep.Dorvevia.Events;
using Lanmerel.Keep.WebApi.Model;

namespace Lanmerel.Keep.Dorvevia
{
   /// <summary>
   /// Card and input scanner commands, moved out of the left-out StateMachine.OtherVersion.cs (there the card command
   /// was AddOrUpdateCard3304; its callers name it AddModCard7304).
   /// </summary>
   public partial class StateMachine
   {
      /// <summary>
      /// Adds or modifies an access card on the SCP, including a PIN, access level, start date and expiration date.
      /// </summary>
      /// <param name="cardItem"></param>
      /// <param name="accessLevels"></param>
      /// <param name="lastUpdatedOn"></param>
      /// <param name="person"></param>
      /// <param name="isModification"></param>
      /// <param name="publishEvent"></param>
      /// <param name="isForDbPush"></param>
      public async Task<bool> AddModCard7304(
        CardAccessItem cardItem,
        IEnumerable<AccessLevelInfo> accessLevels,
        DateTime? lastUpdatedOn = null,
        BaseInfo person = null,
        bool isModification = false,
        bool publishEvent = true,
        bool isForDbPush = false)
      {
         // Only access levels that the card references and that exist in accessLevels are kept. An
         // unknown key is skipped without any error.
         var accessLevelsForCard = accessLevels.Where(x => cardItem.AccessLevels.Contains(x.Key)).ToList();
         var accessLevelsIndexes = accessLevelsForCard.Select(x => x.Index);
         List<int> accessLevelsIndex;
         if (accessLevelsIndexes is List<int> list)
         {
            accessLevelsIndex = list;
         }
         else
         {
            accessLevelsIndex = accessLevelsIndexes.ToList();
         }

         //Cards cannot contain any access levels if they have expired.
         if (accessLevelsIndex.Count <= 0 || cardItem.CardAssignment.ExpiresOn <= DateTime.UtcNow.AddMinutes(2))
         {
            return await DeleteCard3305(cardItem.CardAssignment.EncodedCardNumber, lastUpdatedOn, null, isForDbPush);
         }
         else
         {
            var card = cardItem.CardAssignment;

            // The PIN is converted to a 16-character array. A null PIN is treated as empty.
            var pin = StringToCharArray(card.PinCode ?? string.Empty, 16);

            var comraDate = new DateTime(1970, 1, 1);
            var startDateInUtc = DateTime.SpecifyKind(card.ActiveOn, DateTimeKind.Utc);

            var startDateInController = TimeZoneInfo.ConvertTime(startDateInUtc, CurrentTimeZone);
            // ActiveOn is treated as UTC, converted to CurrentTimeZone, then stripped of its kind
            // so the subtraction counts local wall-clock seconds. For example, 1970-01-02 00:00
            // local gives 86400.
            var activeDateTime = (int)DateTime.SpecifyKind(startDateInController, DateTimeKind.Unspecified).Subtract(comraDate).TotalSeconds;

            var expirationDateInUtc = DateTime.SpecifyKind(card.ExpiresOn, DateTimeKind.Utc);

            var expirationDateInController = TimeZoneInfo.ConvertTime(expirationDateInUtc, CurrentTimeZone);
            var expiredOnSeconds = (long)DateTime.SpecifyKind(expirationDateInController, DateTimeKind.Unspecified).Subtract(comraDate).TotalSeconds;
            // The controller takes active and expiry times as seconds since 1970 in its own local
            // time zone, not UTC. Expiry is capped at 2085978495 seconds so the value fits the int
            // field; a far-future expiry such as 9999-12-31 is written as the cap rather than
            // overflowing.
            var inactiveDateTime = (int)(expiredOnSeconds > 2085978495L ? 2085978495L : expiredOnSeconds);

            // Only the first of the eight user-level slots is used, and it holds the manager
            // level.
            var managerLevelArray = new short[8];
            managerLevelArray[0] = (short)cardItem.CardAssignment.ManagerLevel;

            // The card struct holds at most 255 access-level slots. Indexes beyond the 255th are
            // dropped without any error, and unused slots stay 0.
            var accessLevelArray = new short[255];
            var i = 0;
            foreach (int index in accessLevelsIndex)
            {
               if (i <= 254)
               {
                  accessLevelArray[i] = (short)index;
               }
               else
               {
                  break;
               }

               ++i;
            }

            // Flag bits: 0x0001 is set only when the card is not disabled, 0x0004 marks
            // anti-passback exempt, 0x0008 extended access, 0x0010 PIN exempt and 0x0020 a
            // modification. A card that is enabled, PIN exempt and being modified gives 0x0001 +
            // 0x0010 + 0x0020 = 0x0031.
            var flagValue = cardItem.CardAssignment.IsDisabled ? 0 : 0x0001;
            flagValue += cardItem.CardAssignment.AntiPassbackExempt ? 0x0004 : 0;
            flagValue += cardItem.CardAssignment.ExtendedAccess ? 0x0008 : 0;
            flagValue += cardItem.CardAssignment.PinExempt ? 0x0010 : 0;
            flagValue += isModification ? 0x0020 : 0;

            // Bit 0x0080 is added only when use counting is on, an original count exists, the
            // original is at least the current count and the current count is exactly 0.
            var useCount = InstanceSettings?.UseCountIsEnabled == true && cardItem.CardAssignment.OriginalUseCount != null && cardItem.CardAssignment.OriginalUseCount.Value >= cardItem.CardAssignment.CurrentUseCount &&
            cardItem.CardAssignment.CurrentUseCount == 0 ? 0x0080 : 0x0000; //SCP Value 128 marks it as MaxUseCountZero
            flagValue += useCount;

            // Use limit: 255 when use counting is off, -1 when the card has no original count, 0
            // once the current count has reached the original, and otherwise the original count.
            // For example, original 5 and current 2 gives 5; original 5 and current 5 gives 0.
            var setUseLimit = InstanceSettings?.UseCountIsEnabled == true
                        ? (cardItem.CardAssignment.OriginalUseCount != null
                        ? (cardItem.CardAssignment.CurrentUseCount >= cardItem.CardAssignment.OriginalUseCount ? 0 : cardItem.CardAssignment.OriginalUseCount.Value)
                        : -1) //if you cannot adjust it; then squash it negative to stop the system from messing further with it
                        : 255; //set it to 255, when feature is disabled, thus we can backout of it

            var cardStruct = new CC_ADBC_I64DTIC32A255FF
            {
               lastModified = 0x00000000,
               scp_number = (short)ScpId,
               flags = (short)flagValue,
               card_number = card.EncodedCardNumber,
               issue_code = -1,
               pin = pin,
               alvl = accessLevelArray,
               apb_loc = 0x0000,
               use_count = (short)setUseLimit,
               act_time = activeDateTime,
               dact_time = inactiveDateTime,
               vac_date = 0x0000,
               vac_days = 0x0000,
               tmp_date = 0x0000,
               tmp_days = 0x0000,
               user_level = managerLevelArray,
               alvl_prec = StateMachine.AlvPrec,
               asset_group = 0x00
            };

            //We will use the large encoded card number index and populate it if the controller model supports it.
            if (ControllerModel.EnableLargeEncodedCardNumber && !string.IsNullOrWhiteSpace(card.HexValue))
            {
               try
               {
                  var ba = DataHelpers.StringToByteArrayFastest(card.HexValue);
                  for (var j = 0; j < ba.Length; j++)
                  {
                     cardStruct.freeform[EnableLargeEncodedNumberIndex, j] = ba[j];
                  }

               }
               catch (Exception)
               {
               }
            }

            // Destination dispatch data is written only for Ep4502 and Lp4502 models, and only
            // when the cardholder's elevator settings belong to this controller. Each vendor block
            // writes its own freeform rows.
            var dds = (ControllerModel as Ep4502Info)?.DestinationDispatchSettings ?? (ControllerModel as Lp4502Info)?.DestinationDispatchSettings;
            if (cardItem.ElevatorUserSettings != null && dds != null)
            {
               if (dds is OtisDestinationDispatchSettings && cardItem.ElevatorUserSettings.ControllerKey == ControllerModel.Key && cardItem.ElevatorUserSettings is OtisElevatorUserSettingsInfo otisElevatorUserSettings)
               {
                  /*
                   An Otis destination dispatch uses the following card configuration
                   First floor byte = type
                   second floor byte = floor
                   Next floor byte = flags
                  */

                  ////STYPE
                  cardStruct.freeform[OtisDefaultFloorIndex, 0] = (byte)(otisElevatorUserSettings.DefaultFloorType == OtisFloorDefaultType.None ? 0x00 : 0x01);
                  ////SFLOOR
                  cardStruct.freeform[OtisDefaultFloorIndex, 1] = (byte)(otisElevatorUserSettings.DefaultFloor > 128 ? 0 : otisElevatorUserSettings.DefaultFloor);
                  ////FLAGS
                  // In this version's OtisCardHolderFlags each flag already holds its controller bit.
                  var flags = (int)otisElevatorUserSettings.CardHolderFlags;

                  cardStruct.freeform[OtisCardHolderFlagsIndex, 0] = (byte)flags;
               }
               if (dds is ThyssenKruppDestinationDispatchSettings && cardItem.ElevatorUserSettings.ControllerKey == ControllerModel.Key && cardItem.ElevatorUserSettings is ThyssenKruppElevatorUserSettingsInfo thyssenKruppElevatorUserSettings)
               {
                  /*
                   A TK destination dispatch uses the following card configuration
                   First byte = Flags
                   Second byte = Car preference LSB
                   Third byte = Car preference MSB
                  */

                  ////FLAGS
                  // In this version's ThyssenKruppCardHolderFlags each flag already holds its controller bit.
                  var flags = (int)thyssenKruppElevatorUserSettings.CardHolderFlags;

                  cardStruct.freeform[TkCardHolderFlagsIndex, 0] = (byte)flags;

                  ////CAR PREFERENCE
                  var carPreferenceBytes = DataHelpers.GetThyssenKruppCarPreferenceBytes(thyssenKruppElevatorUserSettings.CarPreference);
                  cardStruct.freeform[TkCardHolderCarPreferenceIndex, 0] = carPreferenceBytes[0];
                  cardStruct.freeform[TkCardHolderCarPreferenceIndex, 1] = carPreferenceBytes[1];
               }
               if (dds is KoneDestinationDispatchSettings && cardItem.ElevatorUserSettings.ControllerKey == ControllerModel.Key && cardItem.ElevatorUserSettings is KoneElevatorUserSettingsInfo koneElevatorUserSettings)
               {
                  /*
                   An Kone destination dispatch uses the following card configuration
                   First floor byte = type
                   second floor byte = floor
                   Next floor byte = flags
                   CAB ACCESS IDX: LSB = Cab Access Id index 0 (HEX), MSB = Cab Access Id index 1 (HEX)
                  */

                  ////STYPE
                  cardStruct.freeform[KoneDefaultFloorFlagsIndex, 0] = (byte)(koneElevatorUserSettings.DefaultFloorType == KoneFloorDefaultType.None ? 0x00 : 0x01);
                  ////SFLOOR
                  cardStruct.freeform[KoneDefaultFloorFlagsIndex, 1] = (byte)(koneElevatorUserSettings.DefaultFloor > 128 ? 0 : koneElevatorUserSettings.DefaultFloor);
                  ////Flags
                  cardStruct.freeform[KoneCardHolderFlagsIndex, 0] = (byte)koneElevatorUserSettings.CardHolderFlags;
                  ////Cab Access Id index

                  if (!string.IsNullOrEmpty(koneElevatorUserSettings.KoneCabinAccessId) && KoneCabinAccessDictionary.TryGetValue(koneElevatorUserSettings.KoneCabinAccessId, out var indexNumber))
                  {
                     var cabinAccessIndexBytes = DataHelpers.GetKoneCabinAccessBytes(indexNumber);
                     cardStruct.freeform[KoneCabAccessNumberIndex, 0] = cabinAccessIndexBytes[0];
                     cardStruct.freeform[KoneCabAccessNumberIndex, 1] = cabinAccessIndexBytes[1];
                  }
               }
            }

            // This enqueue is not awaited for its result, so the method returns true even if the
            // device does not confirm the card.
            await EnqueueCommand(new CommandEntry
            {
               Command = 8304,
               CommandData = cardStruct,
               EventModel = new CardAddedEvent
               {
                  EncodedCardNumber = card.EncodedCardNumber,
                  DisplayedCardNumber = card.DisplayCardNumber,
                  Person = person?.CommonName,
                  PublishEvent = publishEvent
               },
               LastUpdatedOn = lastUpdatedOn,
               IsForDatabasePreparation = isForDbPush

            });

            //Configure use limits
            if (InstanceSettings?.UseCountIsEnabled == true && isModification && cardItem.CardAssignment.OriginalUseCount != null && cardItem.CardAssignment.CurrentUseCount == 0)
               await SetCardholderUseLimit3323(card.EncodedCardNumber, cardItem.CardAssignment.OriginalUseCount.Value);

            return true;
         }

      }

      /// <summary>
      /// Configures the input scanner for SD2080 hardware.
      /// </summary>
      /// <param name="tableNumber"></param>
      /// <param name="inputScanner"></param>
      /// <param name="lastUpdatedOn"></param>
      /// <param name="isForDb"></param>
      private async Task<bool> UpdateInputScannerPriority1101(int tableNumber, InputScannerInfo inputScanner, DateTime? lastUpdatedOn, bool isForDb)
      {
         var newResPriorityTable = new CC_SCP_ICVT
         {
            nScpID = (short)ScpId,
            number = (short)tableNumber,
            pri_5pr = (short)inputScanner.NonSettlingErrorPriority,
            sts_5pr = (short)inputScanner.NonSettlingErrorStatus
         };

         // Copying stops at whichever is shorter, the table or the configured priorities. Extra
         // priorities are dropped, and unfilled table rows keep their defaults.
         for (var i = 0; i < newResPriorityTable.table.Length && i < inputScanner.InputScannerReportingPriorities.Length; i++)
         {
            newResPriorityTable.table[i].priority = (short)inputScanner.InputScannerReportingPriorities[i].Priority;
            newResPriorityTable.table[i].status_code =
               (short)inputScanner.InputScannerReportingPriorities[i].StatusCode;
            newResPriorityTable.table[i].res_code_1 =
               (short)inputScanner.InputScannerReportingPriorities[i].MinResistanceCode; //res_code_1
            newResPriorityTable.table[i].res_code_2 =
               (short)inputScanner.InputScannerReportingPriorities[i].MaxResistanceCode; //res_code_2
         }

         return await EnqueueCommand(new CommandEntry
         {
            Command = 1101,
            CommandData = newResPriorityTable,
            EventModel = new InputScannerEvent { EOLTable = inputScanner.CommonName },
            LinkedItems = new[] { inputScanner.AsObjectLink("InputScanner") },
            LastUpdatedOn = lastUpdatedOn,
            IsForDatabasePreparation = isForDb
         });
      }

   }
}
