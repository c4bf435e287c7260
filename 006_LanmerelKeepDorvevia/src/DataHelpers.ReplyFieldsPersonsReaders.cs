using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using MongoDB.Bson;
using MongoDB.Bson.Serialization;
using Model = Lanmerel.Keep.WebApi.Model;

namespace Lanmerel.Keep.Dorvevia
{
	internal static partial class DataHelpers
	{
		/// <summary>
		/// Writes a header with the bit count, then up to 20 bytes as two uppercase hex digits
		/// each, so the data part is never longer than 40 characters. The array must hold at least
		/// min(20, byte length) entries, or the indexer throws.
		/// </summary>
		public static String GetHexData(this byte[] bytes, Int16 bitcount)
		{
			StringBuilder sb = new StringBuilder();
			// Rounds bits up to whole bytes. For example, 26 bits gives (26 + 7) / 8 = 4 bytes, so
			// 8 hex characters. A bitcount of 0 gives 0 bytes and only the header.
			int length = (bitcount + 7) / 8;  // calculate byte length
			sb = sb.AppendFormat("Card bit length is {0} bits. Raw Card data in HEX: ", bitcount);

			// only log 20 bytes of data
			for (int i = 0; i < 20 && i < length; i++)
			{
				// 0xFF is 255
				sb = sb.AppendFormat("{0:X2}", bytes[i] & 255);
			}
			return sb.ToString() ;
		}

        /// <summary>
        /// Concatenates the first length bytes as two-digit hex, with no header and no cap. For
        /// example, {0x01, 0xAB} with length 2 gives "01AB". A length of zero or less gives an
        /// empty string, and a length beyond the array throws.
        /// </summary>
        public static String GetAuthData(this byte[] bytes, Int16 length)
        {
            StringBuilder sb = new StringBuilder() ;
            for (int i = 0; i < length; i++)
            {
                sb = sb.AppendFormat("{0:X2}", bytes[i]);
            }
            return sb.ToString() ;
        }

		/// <summary>
		/// Writes one digit per byte, taken from the low nibble only, so the high nibble of every
		/// byte is ignored.
		/// </summary>
		public static String GetBCDData(this byte[] bytes, Int16 digitCount)
		{
			StringBuilder sb = new StringBuilder();
			// integer display of digit count
			sb = sb.AppendFormat("Card digits number is {0}. Raw Card data in BCD: ", digitCount);

			for (int i = 0; i < digitCount; i++)
			{
				// Adds the nibble to the character code of '0'. For example, 0x35 & 0xF = 5 gives
				// '5'. Nibble values 10 to 15 produce the characters that follow '9' in the
				// character table instead of digits.
				sb = sb.AppendFormat("{0}", (Char)((bytes[i] & 0xf) + Convert.ToInt32('0')));
			}

			return sb.ToString();
		}

		/// <summary>
		/// Maps an SIO offline reason byte to text. Values not listed, such as 0x07 through 0x0F or
		/// anything above 0x10, fall through to an empty string instead of a description.
		/// </summary>
		public static String GetSioOfflineReason(this byte number)
		{
			switch (number)
			{
				case 0x00:
					return "No Error";
				case 0x01:
					return "Timeout";
				case 0x02:
					return "Length - Rx too long";
				case 0x03:
					return "Length - Tx to SIO was NAK'ed";
				case 0x04:
					return "Checksum error";
				case 0x05:
					return "sequence number error";
				case 0x06:
					return "Busy - System Will Retry";
				case 0x10:
					return "Device is running in loader";
			}

			return String.Empty;
		}

		/// <summary>
		/// Get Human-readable Descriptions for Controller Procedure Transaction Codes
		/// </summary>
		public static String GetProcedureTransaction(this Int16 nTranCode)
		{
			// Codes 1 to 10 have fixed texts. Zero, negative values and anything above 10 give
			// "Unknown Transaction Code" without the number. Codes 4 to 6 and 7 to 9 differ only
			// in their prefix action count.
			switch (nTranCode)
			{
				case 1:
					return "Cancelled (abort delay)";
				case 2:
					return "Executed";
				case 3:
					return "Resumed";
				case 4:
					return "Executed (prefix  256 actions)";
				case 5:
					return "Executed (prefix  512 actions)";
				case 6:
					return "Executed (prefix 1024 actions)";
				case 7:
					return "Resumed  (prefix  256 actions)";
				case 8:
					return "Resumed  (prefix  512 actions)";
				case 9:
					return "Resumed (prefix 1024 actions)";
				case 10:
					return "Executed with no actions";
				default:
					return "Unknown Transaction Code";
			}
		}

		/// <summary>
		/// Get Human-readable Descriptions for Controller Transaction Codes
		/// </summary>
		public static String GetCardFullResaon(int tranCode)
		{
			// Codes 1 to 15 have fixed texts. Every other value returns "Unknown Transaction"
			// without echoing the code, unlike GetCardIdResaon.
			switch (tranCode)
			{
				case 1:
					return "Access Point Locked";
				case 2:
					return "Access Point Unlocked";
				case 3:
					return "Invalid Facility Code";
				case 4:
					return "Invalid Facility Code Extension";
				case 5:
					return "Card/PIN Not Found";
				case 6:
					return "Invalid Issue Code";
				case 7:
					return "Facility Code Only, not used";
				case 8:
					return "Facility Code Only";
				case 9:
					return "Timeout waiting for Host";
				case 10:
					return "Waiting for Grant Confirmation";
				case 11:
					return "Count Exceeded";
				case 12:
					return "Host Denied Request";
				case 13:
					return "Airlock is Busy";
				case 14:
					return "Connection Issue with AAM Component";
				case 15:
					return "Authentication or validation failure";
				default:
					return "Unknown Transaction";
			}
		}

		/// <summary>
		/// Get Human-readable Descriptions for Controller Transaction Codes
		/// </summary>
		public static String GetCardIdResaon(int tranCode)
		{
			// Some codes share the same text (6 and 8, 9 and 10), so the returned string alone
			// cannot recover the code. Codes 25 to 27 are not listed and take the default branch;
			// for example, 26 gives "Unknown Transaction 26".
			switch (tranCode)
			{
				case 1:
					return "Deactivated Card";
				case 2:
					return "Card Not Active yet";
				case 3:
					return "Card has Expired";
				case 4:
					return "Door Schedule";
				case 5:
					return "Wrong PIN";
				case 6:
					return "Anti-passback Violation";
				case 7:
					return "Anti-passback Violation, not used";
				case 8:
					return "Anti-passback Violation";
				case 9:
					return "Duress Code Detected";
				case 10:
					return "Duress Code Detected";
				case 11:
					return "Duress Code Detected, not used";
				case 12:
					return "not used";
				case 13:
					return "used";
				case 14:
					return "No Door Access";
				case 15:
					return "No Second Card Presented";
				case 16:
					return "Occupancy Limit Reached";
				case 17:
					return "Area Not Enabled";
				case 18:
					return "Use Limit Reached";
				case 19:
					return "Unauthorized Assets";
				case 20:
					return "Biometric Verification Error";
				case 21:
					return "used/not used transaction will follow";
				case 22:
					return "No Bio Record";
				case 23:
					return "No Bio Device";
				case 24:
					return "No Escort Card Presented";
				case 28:
					return "Asset is required";
				case 29:
					return "Airlock is Busy";
				case 30:
					return "Incomplete Card and PIN Sequence";
				case 31:
					return "Double Card Event";
				case 32:
					return "Double Card Event while door is Unlocked/Locked Down";
				case 33:
					return "Elevator - floor not in floors served";
				case 34:
					return "Elevator - floor request not authorized";
				case 35:
					return "Elevator - timeout";
				case 36:
					return "Elevator - unknown error";
				case 37:
					return "local verification: not used";
				case 38:
					return "local verification: used";
				case 39:
					return "requires escort, pending escort card";
				case 40:
					return "violates minimum occupancy count";
				case 41:
					return "card pending at another reader";
				default:
					return string.Format("Unknown Transaction {0}", tranCode);
			}
		}

		/// <summary>
		/// The string must be valid base64, or Convert.FromBase64String throws FormatException. The
		/// decoded bytes must form one complete BSON document for the deserializer.
		/// </summary>
		public static BsonDocument BsonBase64ToBsonDocument(this string source)
		{
			var bytes = Convert.FromBase64String(source);
			return BsonSerializer.Deserialize<BsonDocument>(bytes);
		}

		public static List<Model.Link> ToLinks(this BsonArray source)
		{
			// Each element must be a document with a string "Relation" and an "Anchor" subdocument
			// holding string "Href" and "Text". A missing field or a non-string value throws. The
			// output keeps array order, and an empty array gives an empty list.
			return source.Select(element => new { element, relation = element["Relation"].AsString })
												.Select(d => new
												{
													d,
													anchor = new Model.Anchor { Href = d.element["Anchor"]["Href"].AsString, Text = d.element["Anchor"]["Text"].AsString }
												})
												.Select(d => new Model.Link { Anchor = d.anchor, Relation = d.d.relation })
												.ToList();

		}


		public static Model.PersonInfo ToPersonInfo(this BsonDocument source)
		{
            // This empty instance is what gets returned when typed deserialization fails and the
            // discriminator check below does not match.
            Model.PersonInfo personInfo = new Model.PersonInfo();
            try
            {
                // Full typed deserialization is tried first. Any exception is discarded so the
                // manual field-by-field path below can handle documents the class map rejects.
                personInfo = BsonSerializer.Deserialize<Model.PersonInfo>(source);
			    return personInfo;
            }
            catch (Exception) { }
            
			// A null source, or a "_t" whose value or last array entry is not "PersonInfo", skips
			// manual mapping and returns the empty instance. A document without "_t" throws from
			// the indexer.
			if (source != null 
                && ((source["_t"].IsBsonArray
						&& source["_t"].AsBsonArray.Last().AsString == "PersonInfo")
                    || source["_t"].AsString == "PersonInfo"))
			{
				
				// Key and Href must be present strings. The following fields fall back to an empty
				// string or empty collection only when stored as BSON null; if a field is absent,
				// the indexer throws.
				personInfo.Key = source["Key"].AsString;
				personInfo.Links = new List<Model.Link>();
				personInfo.Href = source["Href"].AsString;
				personInfo.Links = source["Links"].IsBsonNull ? new List<Model.Link>() : source["Links"].AsBsonArray.ToLinks();
				personInfo.GivenName = source["GivenName"].IsBsonNull ? string.Empty : source["GivenName"].AsString;
				personInfo.Surname = source["Surname"].IsBsonNull ? string.Empty : source["Surname"].AsString;
				personInfo.CommonName = source["CommonName"].IsBsonNull ? string.Empty : source["CommonName"].AsString;
				personInfo.ObjectLinks = source["ObjectLinks"].IsBsonNull ? new Model.ObjectLinkItem[] { } : source["ObjectLinks"].AsBsonArray.ToObjectLinkItems();

				// When CardAssignments is BSON null, the property keeps the model's default.
				// Otherwise, entries whose converter returns null are skipped, so the list can be
				// shorter than the stored array.
				if (!source["CardAssignments"].IsBsonNull)
				{
					var assignments = new List<Model.CardAssignmentInfo>();
					foreach (var cardAssignment in source[("CardAssignments")].AsBsonArray)
					{
						var info = cardAssignment.AsBsonDocument.ToCardAssignmentInfo();
						if (info is object)
						{
							assignments.Add(info);
						}
					}
					personInfo.CardAssignments = assignments;
				}

				// ElevatorUserSettings is optional. When it is absent, the property is left as is.
				// When it is present but not an array, an empty list is assigned.
				BsonElement accessoriesElement;
				if (source.TryGetElement("ElevatorUserSettings", out accessoriesElement))
				{
					var accessoriesSettings = new List<Model.ElevatorUserSettingsInfo>();
					var accesorisArray = accessoriesElement.Value as BsonArray;
					if (accesorisArray is object)
					{
						foreach (var d in accesorisArray)
						{
							// A failing entry is dropped on its own, so one malformed setting does
							// not discard the rest of the list or the person.
							try
							{
								accessoriesSettings.Add(d.AsBsonDocument.ToElevatorUserSettingsInfo());
							}
							catch { }
						}
					}
					personInfo.ElevatorUserSettings = accessoriesSettings;
				}
			}
			return personInfo;
		}


		/// <summary>
		/// Returns null only when source is null. Every other input either returns a model or
		/// throws from the required-field reads below.
		/// </summary>
		public static Model.DorveviaReaderInfo ToDorveviaReaderInfo(this BsonDocument source)
		{
			if (source != null)
			{
				Model.DorveviaReaderInfo dorveviaReaderInfo;
				try
				{
					dorveviaReaderInfo = BsonSerializer.Deserialize<Model.DorveviaReaderInfo>(source);
					return dorveviaReaderInfo;
				}
				catch (Exception) { }

				// Typed deserialization failed, so the concrete reader type is chosen from the
				// last "_t" entry, which is the most derived class name. The indexer throws when
				// "_t" is missing. Any name not listed below falls back to a plain
				// DorveviaReaderInfo.
				var _t = source["_t"].IsBsonArray ? source["_t"].AsBsonArray.Last().AsString : source["_t"].AsString;
				switch (_t)
				{
					case "Ad400ReaderInfo":
						// A missing SerialNumber or VersionNumber becomes an empty string through
						// the GetValue default, while an explicit BSON null becomes null. A
						// missing LockFunction becomes Invalid, and a missing LockKeypadType
						// becomes None.
						dorveviaReaderInfo = new Model.Ad400ReaderInfo
						{
							LockFunction = (Model.SchlageLockFunctions)source.GetValue("LockFunction", BsonValue.Create(Model.SchlageLockFunctions.Invalid)).AsInt32,
							LockKeypadType = (Model.SchlageKeypadTypes)source.GetValue("LockKeypadType", BsonValue.Create(Model.SchlageKeypadTypes.None)).AsInt32,

							SerialNumber = source.GetValue("SerialNumber", BsonValue.Create(string.Empty)).IsBsonNull ? null : source.GetValue("SerialNumber", BsonValue.Create(string.Empty)).AsString,
							VersionNumber = source.GetValue("VersionNumber", BsonValue.Create("")).IsBsonNull ? null : source.GetValue("VersionNumber", BsonValue.Create("")).AsString

						};

						// A missing LockStatus defaults to BSON null and gives a null LockStatus.
						// A present LockStatus must be a document.
						var lockStatusElement = source.GetValue("LockStatus", BsonNull.Value);
						((Model.Ad400ReaderInfo)dorveviaReaderInfo).LockStatus = lockStatusElement.IsBsonNull ? null : lockStatusElement.AsBsonDocument.ToLockStatus();

						break;

					case "NdeReaderInfo":
						dorveviaReaderInfo = new Model.NdeReaderInfo
						{
							SerialNumber = source.GetValue("SerialNumber", BsonValue.Create(string.Empty)).IsBsonNull ? null : source.GetValue("SerialNumber", BsonValue.Create(string.Empty)).AsString,
							VersionNumber = source.GetValue("VersionNumber", BsonValue.Create("")).IsBsonNull ? null : source.GetValue("VersionNumber", BsonValue.Create("")).AsString
						};

						lockStatusElement = source.GetValue("LockStatus", BsonNull.Value);
						((Model.NdeReaderInfo)dorveviaReaderInfo).LockStatus = lockStatusElement.IsBsonNull ? null : lockStatusElement.AsBsonDocument.ToLockStatus();

						break;

					case "AperioReaderInfo":
						// Aperio readers carry no subtype fields here, so only the common fields
						// below are filled.
						dorveviaReaderInfo = new Model.AperioReaderInfo();
						break;

					case "OsdpReaderInfo":
						// Missing OSDP settings default to false for the flags and 0 for BaudRate
						// and OsdpAddress.
						dorveviaReaderInfo = new Model.OsdpReaderInfo
						{
							UseSecureChannel = source.GetValue("UseSecureChannel", BsonValue.Create(false)).AsBoolean,
							BaudRate = (Model.OsdbBaudRates)source.GetValue("BaudRate", BsonValue.Create(0)).AsInt32,
							OsdpAddress = source.GetValue("OsdpAddress", BsonValue.Create(0)).AsInt32,
							UseDefaultParameters = source.GetValue("UseDefaultParameters", BsonValue.Create(false)).AsBoolean,

							SerialNumber = source.GetValue("SerialNumber", BsonValue.Create(string.Empty)).IsBsonNull ? null : source.GetValue("SerialNumber", BsonValue.Create(string.Empty)).AsString,
							VersionNumber = source.GetValue("VersionNumber", BsonValue.Create("")).IsBsonNull ? null : source.GetValue("VersionNumber", BsonValue.Create("")).AsString
						};
						// A missing AssuranceProfile defaults to Basic, while an explicit BSON
						// null is cast from 0.
						var assurance = source.GetValue("AssuranceProfile", BsonValue.Create(Model.AssuranceProfile.Basic));
						((Model.OsdpReaderInfo)dorveviaReaderInfo).AssuranceProfile = (Model.AssuranceProfile)(assurance.IsBsonNull ? 0 : assurance.AsInt32);
						break;


					case "LeReaderInfo":
						dorveviaReaderInfo = new Model.LeReaderInfo
						{
							SerialNumber = source.GetValue("SerialNumber", BsonValue.Create(string.Empty)).IsBsonNull ? null : source.GetValue("SerialNumber", BsonValue.Create(string.Empty)).AsString,
							VersionNumber = source.GetValue("VersionNumber", BsonValue.Create("")).IsBsonNull ? null : source.GetValue("VersionNumber", BsonValue.Create("")).AsString
						};

						// Apart from the shared LockStatus handling, a missing LeReaderType
						// defaults to F110_5 and a missing LockFunction defaults to Invalid.
						lockStatusElement = source.GetValue("LockStatus", BsonNull.Value);
						((Model.LeReaderInfo)dorveviaReaderInfo).LockStatus = lockStatusElement.IsBsonNull ? null : lockStatusElement.AsBsonDocument.ToLockStatus();


						((Model.LeReaderInfo)dorveviaReaderInfo).LeReaderType = (Model.SchlageLeReaderTypes)source.GetValue("LeReaderType", BsonValue.Create(Model.SchlageLeReaderTypes.F110_5)).AsInt32;
						((Model.LeReaderInfo)dorveviaReaderInfo).LockFunction = (Model.SchlageLockFunctions)source.GetValue("LockFunction", BsonValue.Create(Model.SchlageLockFunctions.Invalid)).AsInt32;
						break;


					default:
						// Unrecognised discriminators still produce a base reader, so the common
						// fields below are kept.
						dorveviaReaderInfo = new Model.DorveviaReaderInfo();
						break;
				}

				// These common fields are read with the indexer and are required. An absent field,
				// or a BSON type that does not match the As accessor, throws. The AsNullable
				// accessors also accept BSON null.
				dorveviaReaderInfo.ControllerIndex = source["ControllerIndex"].AsInt32;
				dorveviaReaderInfo.SioNumber = source["SioNumber"].AsInt32;
				dorveviaReaderInfo.SioIndex = source["SioIndex"].AsInt32;
				dorveviaReaderInfo.DorveviaReaderAccessMethod = (Model.DorveviaReaderAccessMethods)source["DorveviaReaderAccessMethod"].AsInt32;
				dorveviaReaderInfo.OfflineAccessMethod = (Model.DorveviaReaderAccessMethods)source["OfflineAccessMethod"].AsInt32;
				dorveviaReaderInfo.DorveviaReaderType = (Model.DorveviaReaderTypes)source["DorveviaReaderType"].AsInt32;
				dorveviaReaderInfo.DorveviaAntiPassbackType = (Model.DorveviaAntiPassbackTypes)source["DorveviaAntiPassbackType"].AsInt32;
				dorveviaReaderInfo.AntiPassbackTimeout = source["AntiPassbackTimeout"].AsInt32;
				dorveviaReaderInfo.DorveviaKeypadType = (Model.DorveviaKeypadTypes)source["DorveviaKeypadType"].AsInt32;
				dorveviaReaderInfo.StrikeMode = source["StrikeMode"].AsInt32;
				dorveviaReaderInfo.EnableHostCheckBeforeGrant = source["EnableHostCheckBeforeGrant"].AsBoolean;
				dorveviaReaderInfo.HostCheckDefaultIsGrant = source["HostCheckDefaultIsGrant"].AsBoolean;
				dorveviaReaderInfo.UseStrikeFollower = source["UseStrikeFollower"].AsNullableBoolean;
				dorveviaReaderInfo.StrikeFollowerDelay = source["StrikeFollowerDelay"].AsNullableInt32;
				dorveviaReaderInfo.StrikeFollowerPulse = source["StrikeFollowerPulse"].AsNullableInt32;
				dorveviaReaderInfo.AssumeDoorUsed = source["AssumeDoorUsed"].AsBoolean;
				dorveviaReaderInfo.NumberOfFloors = source["NumberOfFloors"].AsNullableInt32;
				dorveviaReaderInfo.LockFunctionMode = source["LockFunctionMode"].AsNullableInt32;
				dorveviaReaderInfo.DoorHeldTime = source["DoorHeldTime"].AsInt32;
				dorveviaReaderInfo.RexUnlockDoor = source["RexUnlockDoor"].AsBoolean;
				dorveviaReaderInfo.NormalGrantAccessTime = source["NormalGrantAccessTime"].AsInt32;
				dorveviaReaderInfo.ExtendedGrantAccessTime = source["ExtendedGrantAccessTime"].AsInt32;

				// These string fields become null, and the collections become empty, when stored
				// as BSON null.
				dorveviaReaderInfo.Key = source["Key"].IsBsonNull ? null : source["Key"].AsString;
				dorveviaReaderInfo.CommonName = source["CommonName"].IsBsonNull ? null : source["CommonName"].AsString;
				dorveviaReaderInfo.InFolderHref = source["InFolderHref"].IsBsonNull ? null : source["InFolderHref"].AsString;
				dorveviaReaderInfo.Href = source["Href"].IsBsonNull ? null : source["Href"].AsString;
				dorveviaReaderInfo.Links = source["Links"].IsBsonNull ? new List<Model.Link>() : source["Links"].AsBsonArray.ToLinks();
				dorveviaReaderInfo.ObjectLinks = source["ObjectLinks"].IsBsonNull ? new Model.ObjectLinkItem[] { } : source["ObjectLinks"].AsBsonArray.ToObjectLinkItems();

				// These fields are optional. When absent, they take the supplied default:
				// ElevatorType becomes BadgeReader and DoorPreHeldTime becomes 0.
				dorveviaReaderInfo.ElevatorType = (Model.DorveviaElevatorType)source.GetValue("ElevatorType", BsonValue.Create(Model.DorveviaElevatorType.BadgeReader)).AsInt32;
				dorveviaReaderInfo.DoorPreHeldTime = source.GetValue("DoorPreHeldTime", BsonValue.Create(0)).AsInt32;
				// BsonValue.Create(null) yields BSON null, so an absent BacnetReadOnly becomes a
				// null bool.
				dorveviaReaderInfo.BacnetReadOnly = source.GetValue("BacnetReadOnly", BsonValue.Create(null)).AsNullableBoolean;

				// For IsTurnstile, RecordRexEvents and TwoCardControl, both an absent field and an
				// explicit BSON null are read as false.
				var isTurnstileElement = source.GetValue("IsTurnstile", BsonValue.Create(false));
				dorveviaReaderInfo.IsTurnstile = isTurnstileElement.IsBsonNull ? false : isTurnstileElement.AsBoolean;

				var recordRexEventsElement = source.GetValue("RecordRexEvents", BsonValue.Create(false));
				dorveviaReaderInfo.RecordRexEvents = recordRexEventsElement.IsBsonNull ? false : recordRexEventsElement.AsBoolean;

				var twoCardControlElement = source.GetValue("TwoCardControl", BsonValue.Create(false));
				dorveviaReaderInfo.TwoCardControl = twoCardControlElement.IsBsonNull ? false : twoCardControlElement.AsBoolean;

				// An absent field is passed on as BSON null, which ToDestinationReaderSettings
				// turns into a null result.
				dorveviaReaderInfo.DestinationReaderSettings = source.GetValue("DestinationReaderSettings", BsonValue.Create(null)).ToDestinationReaderSettings();

				return dorveviaReaderInfo;
			}
			return null;
		}

		public static Model.DestinationReaderSettings ToDestinationReaderSettings(this BsonValue value)
		{
			// A null reference, BSON null or any non-document value all lead to a null result.
			// Only documents are converted.
			if (!(value == null || value.IsBsonNull) && value.IsBsonDocument)
			{
				var bson = value.AsBsonDocument;
				try
				{
					// Typed deserialization is tried first. The catch block rebuilds one of the
					// two known subtypes by hand.
					return BsonSerializer.Deserialize<Model.DestinationReaderSettings>(bson);
				}
				catch
				{
					// A missing "_t" becomes an empty string, matches neither name, and gives
					// null. For an array, the last entry is the most derived class name.
					var _t = bson.GetValue("_t", BsonValue.Create(string.Empty));
					var className = _t.IsBsonArray ? _t.AsBsonArray.Last().AsString : _t.IsBsonNull ? string.Empty : _t.AsString;

					if (className == "OtisDestinationReaderSettings")
					{
						// A missing OtisElevatorMode is cast from 0, and a missing DecIpAddress
						// becomes an empty string.
						var otisElevatorMode = (Model.OtisElevatorModes)bson.GetValue("OtisElevatorMode", BsonValue.Create(0)).AsInt32;
						var decIpAddress = bson.GetValue("DecIpAddress", BsonValue.Create(string.Empty)).AsString;
						return new Model.OtisDestinationReaderSettings { OtisElevatorMode = otisElevatorMode, DecIpAddress = decIpAddress };
					}
					else if (className == "ThyssenKruppDestinationReaderSettings")
					{
						// Missing ThyssenKrupp flags default to false and missing ids default to
						// 0. The stored field names keep their underscores, matching the property
						// names they fill.
						var enablePinEntry = bson.GetValue("EnablePinEntry", BsonValue.Create(false)).AsBoolean;
						var enableSleepMode = bson.GetValue("EnableSleepMode", BsonValue.Create(false)).AsBoolean;
						var esGroupId = bson.GetValue("EsGroup_Id", BsonValue.Create(0)).AsInt32;
						var frontSide = bson.GetValue("FrontSide", BsonValue.Create(false)).AsBoolean;
						var rearSide = bson.GetValue("RearSide", BsonValue.Create(false)).AsBoolean;
						var landingId = bson.GetValue("Landing_Id", BsonValue.Create(0)).AsInt32;
						var objectid = bson.GetValue("Object_Id", BsonValue.Create(0)).AsInt32;

						return new Model.ThyssenKruppDestinationReaderSettings { EnablePinEntry = enablePinEntry, EnableSleepMode = enableSleepMode, EsGroup_Id = esGroupId, FrontSide = frontSide, Landing_Id = landingId, Object_Id = objectid, RearSide = rearSide, };
					}
					else { return null; }
				}
			}
			return null;
		}

	}
}
