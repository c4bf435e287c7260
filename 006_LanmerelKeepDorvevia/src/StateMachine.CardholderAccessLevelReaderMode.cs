/*
 * Builds controller commands for three settings and hands each one to EnqueueCommand, passing its
 * Boolean result straight back. The three settings are the cardholder database layout, an access
 * level's active window and a reader's access mode. The cardholder layout comes from
 * InstanceSettings, or from fixed defaults when those are absent. That method also assigns
 * consecutive free-form field slots for large encoded card numbers and for one elevator dispatch
 * vendor. It records each slot position in StateMachine index properties. Each method takes an
 * isForDb flag and copies it to IsForDatabasePreparation on the queued entry.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Lanmerel.Keep.Dorvevia.Events;
using Lanmerel.Keep.WebApi.Model;

using Dorvevia.ScpdNet.Wrapper;

namespace Lanmerel.Keep.Dorvevia
{
    public partial class StateMachine
    {
        #region cardholder
        /// <summary>
        /// When deleteCards is true, the same layout is sent with a card capacity of zero, and the
        /// event text changes to "Cleared Cards".
        /// </summary>
        public async Task<bool> SendCardholderDetailConfiguration(
            bool deleteCards,
            bool isForDb)
        {
            CC_SCP_ADBS cdd;
            // Without InstanceSettings, the else branch below uses fixed limits: 10000 cards and 8
            // access levels per cardholder.
            if (InstanceSettings != null)
            {
                // Packs the PIN options into one number. For example, DuressMode 1, CharacterMask
                // 3 and PinLength 4 give 4096 + 3*256 + 64 + 4 = 4932. With DuressMode 0 the mask
                // is dropped, so a length of 4 gives 68.
                var pinConfig =
                    (InstanceSettings.DuressMode * 4096) + // duress mode, 0 == dual code based duress; 1 == 1-->9 duress
                    ((InstanceSettings.DuressMode == 0)
                        ? 0
                        : InstanceSettings.CharacterMask) * 256 + // character mask for 1-->9 duress codes
                    64 + // physical reader pin lockout (screw avoidance) threshold
                    InstanceSettings.PinLength; // pin length

                cdd = new CC_SCP_ADBS
                {
                    lastModified = 0, // reset record
                    nScpID = (short)ScpId,
                    nCards = deleteCards ? 0 : InstanceSettings.MaxCardHolders, // max cards
                    nAlvl = (short)InstanceSettings.MaxAccessLevelsPerCardHolder, // max access levels per cardholder
                    nPinDigits = (short)pinConfig,
                    bIssueCode = InstanceSettings.IssueCodeSize,
                    bApbLocation = 1, // Top
                    bActDate = 2, // YYYY/MM/DD
                    bDeactDate = 2, // YYYY/MM/DD
                    bVacationDate = 0, // unsupported
                    bUpgradeDate = 0, // unknown
                    bUserLevel = 7, // unknown
                    bUseLimit = (short)(InstanceSettings.UseCountIsEnabled ? 1 : 0), // enable use limit
                    bSupportTimedApb = 1,
                    nTz = 0, // card level timezone offset unsupported
                    bAssetGroup = 0
                };
            }
            else
            {
                // The value 68 equals the packed layout above with duress mode 0, lockout 64 and
                // PIN length 4.
                cdd = new CC_SCP_ADBS
                {
                    lastModified = 0, // reset record
                    nScpID = (short)ScpId,
                    nCards = deleteCards ? 0 : 10000, // max cards
                    nAlvl = 8, // max access levels per cardholder
                    nPinDigits = 68,
                    bIssueCode = 0, // don't use facilty code
                    bApbLocation = 1, // Top
                    bActDate = 2, // YYYY/MM/DD
                    bDeactDate = 2, // YYYY/MM/DD
                    bVacationDate = 0, // unsupported
                    bUpgradeDate = 0, // unknown
                    bUserLevel = 7, //unknown
                    bUseLimit = 0, // no use limit
                    bSupportTimedApb = 1,
                    nTz = 0, // card level timezone unsupported
                    bAssetGroup = 0
                };
            }

            // Slots in fldsFreeform are handed out in order from zero, so each index depends on
            // which features come before it. With large encoded numbers on and Kone dispatch, the
            // Kone fields land at indices 1, 2 and 3.
            var freeFormCounter = 0;

            if (ControllerModel.EnableLargeEncodedCardNumber)
            {
                // The slot number is stored on the StateMachine, not in a local variable, so it
                // stays on the instance after this method returns.
                EnableLargeEncodedNumberIndex = freeFormCounter++;
                cdd.fldsFreeform[EnableLargeEncodedNumberIndex].nFieldSize = 16;
                cdd.fldsFreeform[EnableLargeEncodedNumberIndex].nFieldType = 1;
            }

            // DestinationDispatchSettings is read from whichever of the two controller types
            // matches. If neither matches, dispatchSettings is null and no vendor slots are added.
            var controllerInfo = ControllerModel as Ep4502Info;
            var controllerInfo2 = ControllerModel as Lp4502Info;
            var dispatchSettings = controllerInfo?.DestinationDispatchSettings
                                   ?? controllerInfo2?.DestinationDispatchSettings;

            // The else-if chain means that at most one vendor's fields are added.
            if (dispatchSettings is OtisDestinationDispatchSettings)
            {
                OtisDefaultFloorIndex = freeFormCounter++;
                cdd.fldsFreeform[OtisDefaultFloorIndex].nFieldSize = 2;
                cdd.fldsFreeform[OtisDefaultFloorIndex].nFieldType = 4;
                OtisCardHolderFlagsIndex = freeFormCounter++;
                cdd.fldsFreeform[OtisCardHolderFlagsIndex].nFieldSize = 1;
                cdd.fldsFreeform[OtisCardHolderFlagsIndex].nFieldType = 5;
            }
            else if (dispatchSettings is ThyssenKruppDestinationDispatchSettings)
            {
                TkCardHolderFlagsIndex = freeFormCounter++;
                cdd.fldsFreeform[TkCardHolderFlagsIndex].nFieldSize = 1;
                cdd.fldsFreeform[TkCardHolderFlagsIndex].nFieldType = 9;

                TkCardHolderCarPreferenceIndex = freeFormCounter++;
                cdd.fldsFreeform[TkCardHolderCarPreferenceIndex].nFieldSize = 2;
                cdd.fldsFreeform[TkCardHolderCarPreferenceIndex].nFieldType = 10;
            }
            else if (dispatchSettings is KoneDestinationDispatchSettings)
            {
                KoneDefaultFloorFlagsIndex = freeFormCounter++;
                cdd.fldsFreeform[KoneDefaultFloorFlagsIndex].nFieldSize = 2;
                cdd.fldsFreeform[KoneDefaultFloorFlagsIndex].nFieldType = 4;

                KoneCardHolderFlagsIndex = freeFormCounter++;
                cdd.fldsFreeform[KoneCardHolderFlagsIndex].nFieldSize = 1;
                cdd.fldsFreeform[KoneCardHolderFlagsIndex].nFieldType = 6;

                KoneCabAccessNumberIndex = freeFormCounter++;
                cdd.fldsFreeform[KoneCabAccessNumberIndex].nFieldSize = 2;
                cdd.fldsFreeform[KoneCabAccessNumberIndex].nFieldType = 7;
            }

            // Apply the freeform flags:
            cdd.nFreeformBlockSize = (short)cdd.fldsFreeform.Sum(x => x.nFieldSize);
            // The block size set just above sums nFieldSize across every fldsFreeform slot. With
            // large encoded numbers and Kone dispatch this gives 16+2+1+2 = 21, provided the
            // untouched slots have a size of zero.
            return await this.EnqueueCommand(new CommandEntry
            {
                Command = 1105,
                CommandData = cdd,
                EventModel = new CommandEventModel(
                    deleteCards ? "Cleared Cards" : "Access Database Configured"),
                IsForDatabasePreparation = isForDb
            }
            );
        }
        #endregion

        #region access levels

        /// <summary>
        /// Sends the activation and deactivation date-times and the escort type for the access
        /// level at accessLevel.Index. lastUpdatedOn is passed through on the queued entry.
        /// </summary>
        public async Task<bool> SetAccessLevelInDorvevia(
            AccessLevelInfo accessLevel,
            DateTime? lastUpdatedOn,
            bool isForDb

        )
        {
            // Both bounds are converted into CurrentTimeZone before being split into fields, so
            // the controller receives local clock values.
            var actDate = accessLevel.StartsOn == null
                ? null
                : (DateTime?)TimeZoneInfo.ConvertTime(accessLevel.StartsOn.Value, CurrentTimeZone);
            var dactDate = accessLevel.EndsOn == null
                ? null
                : (DateTime?)TimeZoneInfo.ConvertTime(accessLevel.EndsOn.Value, CurrentTimeZone);

            // When a bound is null, each of its six date and time fields is set to 0. For example,
            // an access level with no EndsOn sends all nDact fields as zero.
            var data = new CC_ALVL_SPC
            {
                nScpNumber = (short)ScpId,
                nAlvlNumber = (short)accessLevel.Index,
                nActYear = (short)(actDate?.Date.Year ?? 0),
                nActMonth = (short)(actDate?.Date.Month ?? 0),
                nActDay = (short)(actDate?.Date.Day ?? 0),
                nActHh = (short)(actDate?.Hour ?? 0),
                nActMm = (short)(actDate?.Minute ?? 0),
                nActSs = (short)(actDate?.Second ?? 0),
                nDactYear = (short)(dactDate?.Date.Year ?? 0),
                nDactMonth = (short)(dactDate?.Date.Month ?? 0),
                nDactDay = (short)(dactDate?.Date.Day ?? 0),
                nDactHh = (short)(dactDate?.Hour ?? 0),
                nDactMm = (short)(dactDate?.Minute ?? 0),
                nDactSs = (short)(dactDate?.Second ?? 0),
                nEscortCode = (short)accessLevel.EscortType
            };
            // No EventModel is attached here, unlike the cardholder and reader commands.
            return await this.EnqueueCommand(new CommandEntry
            {
                Command = 124,
                CommandData = data,
                LastUpdatedOn = lastUpdatedOn,
                IsForDatabasePreparation = isForDb
            }
            );
        }
        #endregion

        #region reader mode

        /// <summary>
        /// Converts the access method to a controller mode number and queues it. The queued entry
        /// is linked to the reader and carries an event naming the mode.
        /// </summary>
        public async Task<bool> SetReaderMode(
            DorveviaReaderInfo reader,
            DorveviaReaderAccessMethods accessMethod,
            DateTime? lastUpdatedOn,
            bool isForDb
        )
        {
            // A null reader returns false and queues nothing.
            if (reader == null)
            {
                return false;
            }

            // OpenPermanently does not use the mode command below. It goes through
            // TemporaryACRMode334 with the method's numeric value and short.MinValue, and returns
            // that call's result.
            if (accessMethod == DorveviaReaderAccessMethods.OpenPermanently)
            {
                return await this.TemporaryACRMode334(reader, (int)accessMethod, short.MinValue);
            }

            // The enum value maps to a mode as follows: 0→5, 1→6, 2 and 7→7, 3→8, 4→4, 5→2, 6→3.
            // Any other value falls through to 1.
            var mode = new CC_ACRMODE
            {
                scp_number = (short)this.ScpId,
                acr_number = (short)reader.ControllerIndex,
                acr_mode = (short)(
                (short)accessMethod == 0 ? 5 :
                (short)accessMethod == 1 ? 6 :
                ((short)accessMethod == 2 || (short)accessMethod == 7) ? 7 :
                (short)accessMethod == 3 ? 8 :
                (short)accessMethod == 4 ? 4 :
                (short)accessMethod == 5 ? 2 :
                (short)accessMethod == 6 ? 3 :
                1)
            };
            // The event's Mode is converted back from acr_mode rather than taken from
            // accessMethod. This means the event describes the mode actually sent, including the
            // fallback 1.
            return await this.EnqueueCommand(new CommandEntry
            {
                Command = 308,
                CommandData = mode,
                EventModel = new ReaderModeSetEvent
                {
                    Mode = DataHelpers.ToDorveviaReaderAccessMethods(mode.acr_mode),
                    Reader = reader.CommonName
                },
                LinkedItems = new[] { reader.AsObjectLink("Reader") },
                LastUpdatedOn = lastUpdatedOn,
                IsForDatabasePreparation = isForDb
            }
            );
        }

        #endregion
    }
}
