/*
 * Converts MongoDB BSON values into the keep's model objects: destination dispatch settings,
 * ports, object links, inputs, outputs, local areas, triggers, procedures, lock status and
 * elevator access levels. It also holds helpers for raw Deflate, cancellation waits and hex
 * parsing. Most converters first try the BSON serializer's standard mapping for the whole type and
 * return that result. Only when that throws do they build the object field by field, putting in
 * defaults for null or absent values. Those field-by-field paths share ToBaseInfo for the common
 * identity and link fields and ToObjectLinkItems for object links.
 */
#region Directives

using Lanmerel.Keep.WebApi.Model;
using MongoDB.Bson;
using MongoDB.Bson.Serialization;
using System;
using System.Collections.Generic;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

#endregion Directives

namespace Lanmerel.Keep.Dorvevia
{
    internal static partial class DataHelpers
    {
        /// <summary>
        /// Deserialize a destination dispatch settings value
        /// </summary>
        /// <param name="value">Document value</param>
        /// <returns></returns>
        public static DestinationDispatchSettings ToControllerDestinationDispatchSettings(this BsonValue value)
        {
            // A null reference, a BSON null or any non-document value gives null, so callers can
            // pass a missing field directly without checking it first.
            if (value == null
                || value.IsBsonNull
                || !value.IsBsonDocument)
                return null;


            // AsBsonDocument is safe here only because the IsBsonDocument check above has already
            // passed.
            var document = value.AsBsonDocument;

            //try our best to see if we can read the schema as if it were standard
            try
            {
                // When the standard read succeeds its result is returned whole; only when it
                // throws do the discriminator branches below build the returned object.
                return BsonSerializer.Deserialize<DestinationDispatchSettings>(document);
            }
            //oh well, reading it was naive
            catch (Exception) { }

            //time to find out the kind of settings in here
            var d_type = document.GetValue("_t", BsonValue.Create(string.Empty));
            //discriminator could be one string, or an array of all types
            var discriminator = d_type.IsBsonArray
                ? d_type.AsBsonArray.Last().AsString
                : (d_type.IsBsonNull ? string.Empty : d_type.AsString);

            //otis controller!!!
            if (discriminator == "OtisDestinationDispatchSettings")
            {
                // The fallback branches are outside the try, so a field that is present but has
                // the wrong BSON type still throws from AsBoolean or AsInt32. Absent fields take
                // the defaults false and 0.
                bool is_otis_primary_controller = document.GetValue("IsOtisPrimaryController", BsonValue.Create(false)).AsBoolean;
                int floor_offset = document.GetValue("FloorOffset", BsonValue.Create(0)).AsInt32;
                bool has_front_and_rear_floors = document.GetValue("HasFrontAndRearFloors", BsonValue.Create(false)).AsBoolean;

                // Only these three fields are carried over. Any other fields on the stored
                // document are dropped on this path.
                return new OtisDestinationDispatchSettings
                {
                    IsOtisPrimaryController = is_otis_primary_controller,
                    FloorOffset = floor_offset,
                    HasFrontAndRearFloors = has_front_and_rear_floors
                };
            }
            //thyssen krupp
            else if (discriminator == "ThyssenKruppDestinationDispatchSettings")
            {
                // The Thyssen Krupp form reads "IsPrimary" rather than the Otis
                // "IsOtisPrimaryController" key. The HasFrontAndRearFloors key is shared by both
                // forms.
                bool is_primary = document.GetValue("IsPrimary", BsonValue.Create(false)).AsBoolean;
                bool has_front_and_rear_floors = document.GetValue("HasFrontAndRearFloors", BsonValue.Create(false)).AsBoolean;

                // If the discriminator matches neither known subtype, including the empty string
                // used when "_t" is absent, the method falls through to the else branch and
                // returns null.
                return new ThyssenKruppDestinationDispatchSettings
                {
                    IsPrimary = is_primary,
                    HasFrontAndRearFloors = has_front_and_rear_floors
                };
            }
            //none?!
            else
                return null;
        }
        /// <summary>
        /// Enumerate a collection of ports
        /// </summary>
        /// <param name="ports">Ports</param>
        /// <returns>enumeration</returns>
        public static ActivePortItem[] ToActivePorts(this BsonArray ports)
        {
            // Each element is indexed by key, so "BaudRate" and "DriverNumber" must exist in every
            // element; the document indexer throws on a missing key. A stored null becomes 0. An
            // empty array gives an empty result array.
            return ports.Select(port => new ActivePortItem
            {
                BaudRate = port["BaudRate"].IsBsonNull ? 0 : port["BaudRate"].AsInt32,
                DriverNumber = port["DriverNumber"].IsBsonNull ? 0 : port["DriverNumber"].AsInt32
            }).ToArray();
        }
        /// <summary>
        /// Deserialize a sequence of ObjectLink items
        /// </summary>
        /// <param name="document">document sequence</param>
        /// <returns>ObjeckLink items</returns>
        public static ObjectLinkItem[] ToObjectLinkItems(this BsonArray document)
        {
            // The five keys must be present in every item. A null string becomes string.Empty and
            // a null MetaDataBson becomes a zero-length byte array, so consumers never see null in
            // these properties.
            return document.Select(item => new ObjectLinkItem
            {
                Href = item["Href"].IsBsonNull ? string.Empty : item["Href"].AsString,
                LinkedObjectKey = item["LinkedObjectKey"].IsBsonNull ? string.Empty : item["LinkedObjectKey"].AsString,
                CommonName = item["CommonName"].IsBsonNull ? string.Empty : item["CommonName"].AsString,
                Relation = item["Relation"].IsBsonNull ? string.Empty : item["Relation"].AsString,
                MetaDataBson = item["MetaDataBson"].IsBsonNull ? new byte[] { } : item["MetaDataBson"].AsByteArray
            }).ToArray();
        }
        /// <summary>
        /// The Dorvevia MR{IO,IOC}{5,8} readers can operate in multiple modes, not just a magstrip reader.  The driver
        /// displays a human-readable display of the mode of the Dorvevia reader.  We need something to project the
        /// mode of the reader into something that can determine the gesture necessary to use the reader.
        /// </summary>
        /// <param name="mode">Actual mode of the reader</param>
        /// <returns></returns>
        public static string ToDorveviaReaderAccessMethods(this int mode)
        {
            // Only the codes 1 through 8 have names. Any other integer, including 0 and negative
            // values, gives "Unknown Mode".
            switch (mode)
            {
                case 1: return "Disabled";
                case 2: return "Unlocked";
                case 3: return "Locked Down";
                case 4: return "Facility Code Only";
                case 5: return "Card Only";
                case 6: return "PIN Only";
                case 7: return "Card and PIN";
                case 8:
                    return "Card or PIN";
                default:
                    return "Unknown Mode";
            }
        }
        /// <summary>
        /// Builds input info, returning the standard deserializer's result when it succeeds and
        /// otherwise reading each field by hand.
        /// </summary>
        public static DorveviaInputInfo ToDorveviaInputInfo(this BsonDocument document)
        {
            // On the fallback path, this instance is still the one created here, because the
            // failed Deserialize call never assigned to info. Properties that are not set below
            // keep their constructor defaults.
            DorveviaInputInfo info = new DorveviaInputInfo();
            if (!document.IsBsonNull)
            {
                try
                {
                    info = BsonSerializer.Deserialize<DorveviaInputInfo>(document);
                    return info;
                }
                catch (Exception)
                {

                }
                // LatchMode, Debounce and Behaviour turn a stored null into 0, while EntryDelay
                // and ExitDelay keep null as a null int.
                info.LatchMode = document["LatchMode"].IsBsonNull ? 0 : document["LatchMode"].AsInt32;
                info.EntryDelay = document["EntryDelay"].AsNullableInt32;
                info.ExitDelay = document["ExitDelay"].AsNullableInt32;
                info.Debounce = document["Debounce"].IsBsonNull ? 0 : document["Debounce"].AsInt32;
                info.Behaviour = document["Behaviour"].IsBsonNull ? 0 : document["Behaviour"].AsInt32;

                // A null controller, SIO number or SIO index becomes -1 instead of 0, so 0 stays a
                // real index value.
                info.ControllerIndex = document["ControllerIndex"].IsBsonNull ? -1 : document["ControllerIndex"].AsInt32;
                info.SioNumber = document["SioNumber"].IsBsonNull ? -1 : document["SioNumber"].AsInt32;
                info.SioIndex = document["SioIndex"].IsBsonNull ? -1 : document["SioIndex"].AsInt32;
                info.Key = document["Key"].IsBsonNull ? string.Empty : document["Key"].AsString;
                info.CommonName = document["CommonName"].IsBsonNull ? string.Empty : document["CommonName"].AsString;
                info.InFolderHref = document["InFolderHref"].IsBsonNull ? string.Empty : document["InFolderHref"].AsString;
                info.InFolderKey = document["InFolderKey"].IsBsonNull ? string.Empty : document["InFolderKey"].AsString;
                info.Href = document["Href"].IsBsonNull ? string.Empty : document["Href"].AsString;
                info.Links = document["Links"].IsBsonNull ? new List<Link>() : document["Links"].AsBsonArray.ToLinks();

                info.ObjectLinks = document["ObjectLinks"].IsBsonNull ? new ObjectLinkItem[] { } : document["ObjectLinks"].AsBsonArray.ToObjectLinkItems();
                // GetValue with a BSON null default means an absent key and a stored null both
                // come through as a null bool.
                info.BacnetReadOnly = document.GetValue("BacnetReadOnly", BsonValue.Create(null)).AsNullableBoolean;

                var hold_time = document.GetValue("HoldTime", BsonValue.Create(null));
                // A value that is null, absent or not numeric gives a null HoldTime instead of
                // throwing.
                info.HoldTime = hold_time.IsBsonNull || !hold_time.IsNumeric ? null : hold_time.AsNullableInt32;

                var is_disabled = document.GetValue("IsDisabled", BsonBoolean.Create(false));
                // IsDisabled is true only when the stored value is a boolean true. Any other type,
                // or a missing key, gives false.
                info.IsDisabled = is_disabled.IsBoolean && is_disabled.AsBoolean;
            }
            return info;
        }
        /// <summary>
        /// Reads the six fields common to every model type here. The output, area, trigger,
        /// procedure and elevator converters copy its result into their own objects on their
        /// fallback paths. All six keys must be present, and null strings become string.Empty.
        /// </summary>
        public static BaseInfo ToBaseInfo(this BsonDocument document)
        {
            BaseInfo info = new BaseInfo
            {
                Key = document["Key"].IsBsonNull ? string.Empty : document["Key"].AsString,
                CommonName = document["CommonName"].IsBsonNull ? string.Empty : document["CommonName"].AsString,
                InFolderHref = document["InFolderHref"].IsBsonNull ? string.Empty : document["InFolderHref"].AsString,
                InFolderKey = document["InFolderKey"].IsBsonNull ? string.Empty : document["InFolderKey"].AsString,
                Href = document["Href"].IsBsonNull ? string.Empty : document["Href"].AsString,
                Links = document["Links"].IsBsonNull ? new List<Link>() : document["Links"].AsBsonArray.ToLinks()
            };
            return info;
        }
        public static DorveviaOutputInfo ToDorveviaOutputInfo(this BsonDocument document)
        {
            DorveviaOutputInfo info = new DorveviaOutputInfo();
            try
            {
                info = BsonSerializer.Deserialize<DorveviaOutputInfo>(document);
                return info;
            }
            catch (Exception)
            {
            }

            // The base fields are read into a separate BaseInfo and copied one by one, because
            // info is a DorveviaOutputInfo instance and not the object ToBaseInfo returns.
            var base_info = ToBaseInfo(document);
            info.Key = base_info.Key;
            info.CommonName = base_info.CommonName;
            info.InFolderHref = base_info.InFolderHref;
            info.InFolderKey = base_info.InFolderKey;
            info.Href = base_info.Href;
            info.Links = base_info.Links;

            // The integer is cast to DorveviaOutputModes without a range check, so an undefined
            // number is kept as-is in the enum. An absent Mode gives 0.
            info.Mode = (DorveviaOutputModes)document.GetValue("Mode", BsonValue.Create(0)).AsInt32;
            info.ActivationTime = document.GetValue("ActivationTime", BsonValue.Create(0)).AsInt32;

            // Unlike the input converter, these use GetValue defaults, so -1 applies when the key
            // is absent rather than when it holds null.
            info.ControllerIndex = document.GetValue("ControllerIndex", BsonValue.Create(-1)).AsInt32;
            info.SioNumber = document.GetValue("SioNumber", BsonValue.Create(-1)).AsInt32;
            info.SioIndex = document.GetValue("SioIndex", BsonValue.Create(-1)).AsInt32;
            info.ObjectLinks = document["ObjectLinks"].IsBsonNull ? new ObjectLinkItem[] { } : document["ObjectLinks"].AsBsonArray.ToObjectLinkItems();
            info.BacnetReadOnly = document.GetValue("BacnetReadOnly", BsonValue.Create(null)).AsNullableBoolean;

            return info;
        }
        /// <summary>
        /// Local area conversion: standard deserialization, or else the base fields plus area
        /// counters and flags.
        /// </summary>
        public static LocalAreaInfo ToLocalAreaInfo(this BsonDocument document)
        {
            LocalAreaInfo info = new LocalAreaInfo();
            try
            {
                info = BsonSerializer.Deserialize<LocalAreaInfo>(document);
                return info;
            }
            catch (Exception)
            {
            }

            // Copies the shared identity and link fields from ToBaseInfo.
            var base_info = ToBaseInfo(document);
            info.Key = base_info.Key;
            info.CommonName = base_info.CommonName;
            info.InFolderHref = base_info.InFolderHref;
            info.InFolderKey = base_info.InFolderKey;
            info.Href = base_info.Href;
            info.Links = base_info.Links;

            // Absent keys give 0 for the index and counters and false for the flags, so an
            // incomplete area reads as disabled with zero occupancy.
            info.Index = document.GetValue("Index", BsonValue.Create(0)).AsInt32;
            info.IsAirLock = document.GetValue("IsAirLock", BsonValue.Create(false)).AsBoolean;
            info.IsEnabled = document.GetValue("IsEnabled", BsonValue.Create(false)).AsBoolean;
            info.IsMultipleOccupancy = document.GetValue("IsMultipleOccupancy", BsonValue.Create(false)).AsBoolean;
            info.LogCountDown = document.GetValue("LogCountDown", BsonValue.Create(0)).AsInt32;
            info.LogCountUp = document.GetValue("LogCountUp", BsonValue.Create(0)).AsInt32;
            info.MaximumOccupancy = document.GetValue("MaximumOccupancy", BsonValue.Create(0)).AsInt32;
            info.Occupancy = document.GetValue("Occupancy", BsonValue.Create(0)).AsInt32;
            info.ObjectLinks = document["ObjectLinks"].IsBsonNull ? new ObjectLinkItem[] { } : document["ObjectLinks"].AsBsonArray.ToObjectLinkItems();
            return info;
        }
        /// <summary>
        /// Trigger conversion: standard deserialization, or else the base fields plus the nested
        /// event trigger and manager and controller indexes.
        /// </summary>
        public static HgTriggerInfo ToHgTriggerInfo(this BsonDocument document)
        {
            HgTriggerInfo info = new HgTriggerInfo();
            try
            {
                info = BsonSerializer.Deserialize<HgTriggerInfo>(document);
                return info;
            }
            catch (Exception)
            {
            }

            // Copies the shared identity and link fields from ToBaseInfo.
            var base_info = ToBaseInfo(document);
            info.Key = base_info.Key;
            info.CommonName = base_info.CommonName;
            info.InFolderHref = base_info.InFolderHref;
            info.InFolderKey = base_info.InFolderKey;
            info.Href = base_info.Href;
            info.Links = base_info.Links;

            // A missing EventTrigger is replaced by an empty document, which still goes through
            // ToHgEventTriggerItem, so EventTrigger gets a value from that method instead of being
            // left unset.
            info.EventTrigger = document.GetValue("EventTrigger", BsonValue.Create(new BsonDocument())).AsBsonDocument.ToHgEventTriggerItem();
            // ManagerIndex defaults to -1 when absent, but ControllerIndex defaults to 0, unlike
            // the output converter's -1.
            info.ManagerIndex = document.GetValue("ManagerIndex", BsonValue.Create(-1)).AsInt32;
            info.MangerLevel = document.GetValue("MangerLevel", BsonValue.Create(0)).AsInt32;
            info.ControllerIndex = document.GetValue("ControllerIndex", BsonValue.Create(0)).AsInt32;

            info.ObjectLinks = document["ObjectLinks"].IsBsonNull ? new ObjectLinkItem[] { } : document["ObjectLinks"].AsBsonArray.ToObjectLinkItems();

            return info;
        }

        /// <summary>
        /// Reads the event trigger nested inside a trigger document. Every field on the fallback
        /// path reads with a default, so an empty document converts without a missing-key error.
        /// </summary>
        public static HgEventTriggerItem ToHgEventTriggerItem(this BsonDocument document)
        {
            HgEventTriggerItem info = new HgEventTriggerItem();
            try
            {
                info = BsonSerializer.Deserialize<HgEventTriggerItem>(document);
                return info;
            }
            catch (Exception)
            {
            }
            info.Key = document.GetValue("Key", BsonValue.Create(string.Empty)).AsString;
            info.EventArg = document.GetValue("EventArg", BsonValue.Create(0)).AsInt32;
            // The key is read as "EventCode", then as "Eventcode" with a lowercase c; if neither
            // is present it falls back to 0.
            info.EventCode = document.GetValue("EventCode", document.GetValue("Eventcode", BsonValue.Create(0))).AsInt32;
            // EventSource defaults to 0 when absent.
            info.EventSource = document.GetValue("EventSource", BsonValue.Create(0)).AsInt32;
            // When the key is absent, the default array holds one element of value 0, which passes
            // the Int32 filter, so EventTransactions becomes {0} rather than empty. Elements of
            // any other BSON type are silently skipped.
            var transactions = document.GetValue("EventTransactions", BsonValue.Create(new int[1]))
                .AsBsonArray.Where(value => value.IsInt32).Select(value => value.AsInt32).ToList();
            info.EventTransactions = transactions.ToArray();
            // SourceType and CommonName default to string.Empty when absent.
            info.SourceType = document.GetValue("SourceType", BsonValue.Create(string.Empty)).AsString;
            info.CommonName = document.GetValue("CommonName", BsonValue.Create(string.Empty)).AsString;
            return info;
        }
        /// <summary>
        /// Procedure conversion: standard deserialization, or else the base fields plus the actions
        /// text and controller index.
        /// </summary>
        public static HgProcedureInfo ToHgProcedureInfo(this BsonDocument document)
        {
            HgProcedureInfo info = new HgProcedureInfo();
            try
            {
                info = BsonSerializer.Deserialize<HgProcedureInfo>(document);
                return info;
            }
            catch (Exception)
            {
            }

            // Copies the shared identity and link fields from ToBaseInfo.
            var base_info = ToBaseInfo(document);
            info.Key = base_info.Key;
            info.CommonName = base_info.CommonName;
            info.InFolderHref = base_info.InFolderHref;
            info.InFolderKey = base_info.InFolderKey;
            info.Href = base_info.Href;
            info.Links = base_info.Links;

            // Actions is kept as one string and is not parsed here. It defaults to string.Empty
            // and ControllerIndex to 0 when absent.
            info.Actions = document.GetValue("Actions", BsonValue.Create(string.Empty)).AsString;
            info.ControllerIndex = document.GetValue("ControllerIndex", BsonValue.Create(0)).AsInt32;

            info.ObjectLinks = document["ObjectLinks"].IsBsonNull ? new ObjectLinkItem[] { } : document["ObjectLinks"].AsBsonArray.ToObjectLinkItems();

            return info;
        }
        /// <summary>
        /// Builds the lock status flags directly from the document, with no standard
        /// deserialization attempt first.
        /// </summary>
        public static SchlageStatusItem ToLockStatus(this BsonDocument document)
        {
            // A BSON null gives null instead of a status object with every flag false.
            if (document.IsBsonNull)
                return null;

            // Each flag is false when its key is absent. The first one reads the key "IsIpBActive"
            // into IsIPBActive, and key lookup is case-sensitive, so a stored "IsIPBActive" key
            // would not be found.
            SchlageStatusItem info = new SchlageStatusItem
            {
                IsIPBActive = document.GetValue("IsIpBActive", BsonValue.Create(false)).AsBoolean,
                IsMagneticTamperActive = document.GetValue("IsMagneticTamperActive", BsonValue.Create(false)).AsBoolean,
                IsMotorStallActive = document.GetValue("IsMotorStallActive", BsonValue.Create(false)).AsBoolean,
                IsDeadboltActive = document.GetValue("IsDeadboltActive", BsonValue.Create(false)).AsBoolean,
                IsLowBatteryActive = document.GetValue("IsLowBatteryActive", BsonValue.Create(false)).AsBoolean,
                IsKeyswitchActive = document.GetValue("IsKeyswitchActive", BsonValue.Create(false)).AsBoolean,
                IsBezelTamperActive = document.GetValue("IsBezelTamperActive", BsonValue.Create(false)).AsBoolean,
                IsRFLossActive = document.GetValue("IsRFLossActive", BsonValue.Create(false)).AsBoolean,
                IsLockClutchActive = document.GetValue("IsLockClutchActive", BsonValue.Create(false)).AsBoolean,
                IsRequesttoEnterActive = document.GetValue("IsRequesttoEnterActive", BsonValue.Create(false)).AsBoolean,
                IsCriticalBatteryActive = document.GetValue("IsCriticalBatteryActive", BsonValue.Create(false)).AsBoolean

            };
            // Returns the assembled flags; the document's remaining fields are ignored.
            return info;
        }
        /// <summary>
        /// Elevator access level conversion, guarded by a null check, then standard deserialization
        /// with a base-field fallback.
        /// </summary>
        public static ElevatorAccessLevelInfo ToElevatorAccessLevelInfo(this BsonDocument document)
        {
            if (document.IsBsonNull)
                return null;
            var info = new ElevatorAccessLevelInfo();
            try
            {
                info = BsonSerializer.Deserialize<ElevatorAccessLevelInfo>(document);
                return info;
            }
            catch (Exception)
            {
            }
            // Copies the shared identity and link fields from ToBaseInfo.
            var base_info = ToBaseInfo(document);
            info.Key = base_info.Key;
            info.CommonName = base_info.CommonName;
            info.InFolderHref = base_info.InFolderHref;
            info.InFolderKey = base_info.InFolderKey;
            info.Href = base_info.Href;
            info.Links = base_info.Links;

            // Index defaults to -1 when absent, so 0 stays a valid level index.
            info.Index = document.GetValue("Index", BsonValue.Create(-1)).AsInt32;
            info.ObjectLinks = document["ObjectLinks"].IsBsonNull ? new ObjectLinkItem[] { } : document["ObjectLinks"].AsBsonArray.ToObjectLinkItems();
            // Returns the partially filled object from the fallback path.
            return info;
        }

        /// <summary>
        /// Simple wrapper for "DeflateStream" to compress a stream without adding a header with length checksum.
        /// Useful for fixed byte[] structs that already have length byte arrays or char counts
        /// </summary>
        /// <param name="data">A given byte array to be compressed via Deflate (without a header)</param>
        /// <returns>An array of bytes of the input param data after compression</returns>
        public static byte[] CompressBytes(byte[] data)
        {
            // The output stream comes from _memoryStreamManager. The inner DeflateStream is opened
            // with leaveOpen true so that output stays usable after it is disposed.
            using (var output = _memoryStreamManager.GetStream("compress"))
            {
                // Deflate is raw, with no zlib or gzip header or checksum, so only DecompressBytes
                // or another raw inflater can read the result.
                using (var dstream = new DeflateStream(output, CompressionLevel.Optimal, true))
                {
                    // The whole input array is written in one call. An empty array still produces
                    // a short final Deflate block.
                    dstream.Write(data, 0, data.Length);
                }
                // ToArray is called only after the DeflateStream has been disposed, because
                // disposing flushes the final compressed block into output.
                return output.ToArray();
            }
        }

        /// <summary>
        /// Simple wrapper for "DeflateStream" to decompress a stream without looking for a header with length checksum.
        /// Useful for fixed byte[] structs that already have length byte arrays or char counts
        /// </summary>
        /// <param name="data">A given byte array to be inflated via Deflate (without a header)</param>
        /// <returns>An array of bytes of the input param data after decompression</returns>
        public static byte[] DecompressBytes(byte[] data)
        {
            // The input stream is filled with a copy of data from offset 0 for its full length,
            // and output is a separate pooled stream to collect the inflated bytes.
            using (var input = _memoryStreamManager.GetStream("decompress", data, 0, data.Length))
            using (var output = _memoryStreamManager.GetStream())
            {
                // Decompress mode reads raw Deflate data. Input that is not valid Deflate makes
                // CopyTo throw.
                using (var dstream = new DeflateStream(input, CompressionMode.Decompress, true))
                {
                    // CopyTo reads until the end of the compressed data, so the output length does
                    // not need to be known in advance.
                    dstream.CopyTo(output);
                }
                // Returns the inflated bytes after the DeflateStream has closed; the using blocks
                // then release both pooled streams.
                return output.ToArray();
            }
        }

        /// <summary>
        /// An asynchronous cancellation signal wait wrapper.  Mild alternative to passing tokens around, nice to tie
        /// a continuation (ContinueWith) to this token, then tie it to a timeout task.  Great for blocking on response
        /// to command
        /// 
        /// Recommended practice is to dispose of the returned registration when done.
        /// </summary>
        /// <param name="cancellationToken">CancellationToken itself</param>
        /// <returns>Tuple of a Task<bool> to await for cancellation, CancellationRegistrerin to clean up</returns>
        public static Tuple<Task<bool>, CancellationTokenRegistration> WhenCanceled(this CancellationToken cancellationToken)
        {
            // The task completes only through the registration below. For a token that can never
            // be canceled, such as CancellationToken.None, it never completes.
            var tcs = new TaskCompletionSource<bool>();

            // The TaskCompletionSource is passed as callback state rather than captured. If the
            // token is already canceled, Register runs the callback at once, so the task completes
            // immediately with true.
            var reg = cancellationToken.Register(
                s => ((TaskCompletionSource<bool>)s).SetResult(true), tcs);

            // The caller owns the registration and should dispose it, which unhooks the callback
            // from the token.
            return Tuple.Create(tcs.Task, reg);
        }

        /// <summary>
        /// Converts a hex string to a byte array
        /// </summary>
        /// <param name="hex"></param>
        /// <returns></returns>
        public static byte[] StringToByteArrayFastest(string hex)
        {
            // An odd-length string is padded with a leading zero. For example, "ABC" becomes
            // "0ABC" and converts to the bytes 0x0A and 0xBC.
            if (hex.Length % 2 == 1)
                hex = "0" + hex;
            // Uppercasing lets lowercase digits go through GetHexVal's uppercase-only arithmetic.
            hex = hex.ToUpper();
            // The result length is half the padded string length, so an empty string gives an
            // empty array.
            byte[] arr = new byte[hex.Length >> 1];

            // Each byte i takes the characters at 2i and 2i+1. For "BC", 'B' gives 11 and 'C'
            // gives 12, so the byte is 11*16+12 = 188, or 0xBC.
            for (int i = 0; i < hex.Length >> 1; ++i)
            {
                // The high nibble is shifted left by 4 and added to the low nibble. Characters
                // other than hex digits give wrong values instead of an error.
                arr[i] = (byte)((GetHexVal(hex[i << 1]) << 4) + (GetHexVal(hex[(i << 1) + 1])));
            }

            return arr;
        }

        /// <summary>
        /// Turns one uppercase hex character into its value by subtracting from its character code.
        /// </summary>
        private static int GetHexVal(char hex)
        {
            // Codes below 58 are the digits '0' to '9' (48 to 57), so subtracting 48 gives 0 to 9.
            // 'A' (65) minus 55 gives 10, and so on up to 'F' giving 15.
            int val = (int)hex;
            //For uppercase A-F letters:
            return val - (val < 58 ? 48 : 55);
        }
    }
}
