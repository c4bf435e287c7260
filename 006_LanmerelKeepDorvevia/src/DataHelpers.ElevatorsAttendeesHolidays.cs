/*
 * Converts stored MongoDB BSON values into web API model objects for elevator user settings, Kone
 * cabin access, attendees and holiday days, and also formats a few status and reply texts. The
 * user settings, cabin access, attendee and holiday converters first try BsonSerializer. Only when
 * it throws do they rebuild the object field by field from the raw document, putting defaults in
 * place of null values. In that fallback, the elevator and cabin converters pick the concrete type
 * from the "_t" discriminator, which may be a single string or an array whose last entry is
 * matched. Shared fields come from ToBaseInfo, and links come from ToObjectLinkItems.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Lanmerel.Keep.WebApi.Model;

using MongoDB.Bson;
using MongoDB.Bson.Serialization;

namespace Lanmerel.Keep.Dorvevia
{
  static partial class DataHelpers
  {
    /// <summary>
    /// Maps 1 to "Secure", 2 to "Public" and 3 to "Disabled"; any other value, such as 0 or 4,
    /// gives an empty string.
    /// </summary>
    public static string ToElevatorFloorStatus(this int status)
    {
      return status == 1
        ? "Secure"
        : status == 2
          ? "Public"
          : status == 3
            ? "Disabled"
            : string.Empty;
    }

    /// <summary>
    /// Returns an empty array for BSON null or any non-array value. An element whose read throws,
    /// such as a non-document item, is dropped by the catch, so the result can be shorter than the
    /// stored array.
    /// </summary>
    static ControllerPackage[] ToControllerPackageArray(this BsonValue value)
    {
      if (value.IsBsonNull || !value.IsBsonArray)
        return new ControllerPackage[0];

      var list = new List<ControllerPackage>();

      foreach (var item in value.AsBsonArray)
      {
        try
        {
          // GetValue defaults cover absent fields, and the type checks below catch fields that are
          // present but null or of the wrong type. For example, an "InstalledOn" stored as text
          // becomes DateTime.MinValue.
          var bsonName    = item.AsBsonDocument.GetValue("PackageName", string.Empty);
          var bsonVersion = item.AsBsonDocument.GetValue("PackageVersion", string.Empty);
          var bsonDate    = item.AsBsonDocument.GetValue("InstalledOn", DateTime.MinValue);
          list.Add(new ControllerPackage
                   {
                     PackageName = bsonName.IsBsonNull || !bsonName.IsString ? string.Empty : bsonName.AsString,
                     PackageVersion = bsonVersion.IsBsonNull || !bsonVersion.IsString ? string.Empty : bsonVersion.AsString,
                     InstalledOn = bsonDate.IsBsonNull || !bsonDate.IsValidDateTime ? DateTime.MinValue : bsonDate.ToUniversalTime()
                   });
        }
        catch (Exception)
        {
          // no-op
        }
      }

      return list.ToArray();
    }

    public static ElevatorUserSettingsInfo ToElevatorUserSettingsInfo(this BsonValue value)
    {
      if (value is BsonNull)
        return null;

      try
      {
        // A successful deserialization follows the stored discriminator; any failure moves on to
        // the manual rebuild below.
        return BsonSerializer.Deserialize<ElevatorUserSettingsInfo>(value.AsBsonDocument);
      }
      catch (Exception)
      {
        // A value that is not a document makes doc null and ends at the final return null.
        var doc = value as BsonDocument;
        if (doc != null)
        {
          // The array form is compared by its last element. A document whose "_t" matches none of
          // the three names reaches return null.
          if ((doc["_t"].IsBsonArray && doc["_t"].AsBsonArray.Last().AsString == "OtisElevatorUserSettingsInfo")  ||
              doc["_t"].AsString == "OtisElevatorUserSettingsInfo")
          {
            // These fields are read with the indexer, so each one must exist in the document; only
            // a stored null is replaced, here by an empty string, floor 0, AccessGranted or None.
            var info = new OtisElevatorUserSettingsInfo
            {
              ControllerKey = doc["ControllerKey"].IsBsonNull ? string.Empty : doc["ControllerKey"].AsString,
              CardHolderFlags = doc["CardHolderFlags"].IsBsonNull ? OtisCardHolderFlags.AccessGranted : (OtisCardHolderFlags)doc["CardHolderFlags"].AsInt32,
              DefaultFloor = doc["DefaultFloor"].IsBsonNull ? 0 : doc["DefaultFloor"].AsInt32,
              DefaultFloorType = doc["DefaultFloorType"].IsBsonNull ? OtisFloorDefaultType.None : (OtisFloorDefaultType)doc["DefaultFloorType"].AsInt32,
              Href = doc["Href"].IsBsonNull ? string.Empty : doc["Href"].AsString
            };

            return info;
          }

          if ((doc["_t"].IsBsonArray && doc["_t"].AsBsonArray.Last().AsString == "ThyssenKruppElevatorUserSettingsInfo")  ||
              doc["_t"].AsString == "ThyssenKruppElevatorUserSettingsInfo")
          {
            // A null CardHolderFlags becomes KeepHasControl, and a null CarPreference becomes 0.
            var info = new ThyssenKruppElevatorUserSettingsInfo()
            {
              ControllerKey = doc["ControllerKey"].IsBsonNull ? string.Empty : doc["ControllerKey"].AsString,
              CardHolderFlags = doc["CardHolderFlags"].IsBsonNull ? ThyssenKruppCardHolderFlags.KeepHasControl : (ThyssenKruppCardHolderFlags)doc["CardHolderFlags"].AsInt32,
              CarPreference = doc["CarPreference"].IsBsonNull ? 0 : doc["CarPreference"].AsInt32,
              Href = doc["Href"].IsBsonNull ? string.Empty : doc["Href"].AsString
            };

            return info;
          }

          if ((doc["_t"].IsBsonArray && doc["_t"].AsBsonArray.Last().AsString == "KoneElevatorUserSettingsInfo")  ||
              doc["_t"].AsString == "KoneElevatorUserSettingsInfo")
          {
            // Unlike the indexer-read fields, KoneCabinAccessId may be absent. It becomes empty
            // when it is missing, null or not a string.
            var kCabAccBson = doc.GetValue("KoneCabinAccessId", string.Empty);
            var info = new KoneElevatorUserSettingsInfo
            {
              ControllerKey = doc["ControllerKey"].IsBsonNull ? string.Empty : doc["ControllerKey"].AsString,
              CardHolderFlags = doc["CardHolderFlags"].IsBsonNull ? KoneCardHolderFlags.None : (KoneCardHolderFlags)doc["CardHolderFlags"].AsInt32,
              DefaultFloor = doc["DefaultFloor"].IsBsonNull ? 0 : doc["DefaultFloor"].AsInt32,
              DefaultFloorType = doc["DefaultFloorType"].IsBsonNull ? KoneFloorDefaultType.None : (KoneFloorDefaultType)doc["DefaultFloorType"].AsInt32,
              KoneCabinAccessId = kCabAccBson.IsBsonNull || !kCabAccBson.IsString ? string.Empty : kCabAccBson.AsString,
              Href = doc["Href"].IsBsonNull ? string.Empty : doc["Href"].AsString
            };

            return info;
          }
        }
      }

      return null;
    }

    public static KoneCabinAccessInfo ToKoneCabinAccessInfo(this BsonValue value)
    {
      if (value is BsonNull)
        return null;

      try
      {
        return BsonSerializer.Deserialize<KoneCabinAccessInfo>(value.AsBsonDocument);
      }
      catch (Exception)
      {
        var doc = value as BsonDocument;
        if (doc != null)
        {
          var info = new KoneCabinAccessInfo();
          // info is returned only when "_t" names KoneCabinAccessInfo; otherwise the method falls
          // through to null.
          if ((doc["_t"].IsBsonArray && doc["_t"].AsBsonArray.Last().AsString == "KoneCabinAccessInfo")  ||
              doc["_t"].AsString == "KoneCabinAccessInfo")
          {
            var bi = doc.ToBaseInfo();
            info.Key = bi.Key;
            info.CommonName = bi.CommonName;
            info.InFolderHref = bi.InFolderHref;
            info.InFolderKey = bi.InFolderKey;
            info.Href = bi.Href;
            info.Links = bi.Links;
            // A missing Index becomes -1.
            info.Index = doc.GetValue("Index", BsonValue.Create(-1)).AsInt32;
            info.ObjectLinks=doc["ObjectLinks"].IsBsonNull ? new ObjectLinkItem[0] : doc["ObjectLinks"].AsBsonArray.ToObjectLinkItems();
            // A missing field defaults to a 255-entry array of false, so the result holds 255
            // false values. A stored null or non-array value gives an empty array instead.
            var ecaBson = doc.GetValue("ElevatorCabinAllowed", BsonValue.Create(new bool[255]));
            info.ElevatorCabinAllowed = !ecaBson.IsBsonNull && ecaBson.IsBsonArray ? ecaBson.AsBsonArray.Select(x => x.AsBoolean).ToArray()
              : new bool[0];

            return info;
          }
        }
      }

      return null;
    }

    public static AttendeeInfo ToAttendeeInfo(this BsonDocument document)
    {
      if (document.IsBsonNull)
        return null;
      try
      {
        // When deserialization throws, the attendee is rebuilt by hand below.
        return BsonSerializer.Deserialize<AttendeeInfo>(document);
      }
      catch (Exception)
      {
      }

      var info = new AttendeeInfo();
      var baseInfo = document.ToBaseInfo();
      info.Key = baseInfo.Key;
      info.CommonName = baseInfo.CommonName;
      info.InFolderHref = baseInfo.InFolderHref;
      info.InFolderKey = baseInfo.InFolderKey;
      info.Href = baseInfo.Href;
      info.Links = baseInfo.Links;
      // ObjectLinks is read without a null check, so the document must hold an array there.
      info.ObjectLinks = document["ObjectLinks"].AsBsonArray.ToObjectLinkItems();

      // Card is assigned only when it is stored as a sub-document; otherwise it keeps whatever
      // value the AttendeeInfo constructor gave it.
      var cardBson = document.GetValue("Card", BsonValue.Create(BsonNull.Value));
      if (!cardBson.IsBsonNull && cardBson.IsBsonDocument)
      {
        var cardInfo = cardBson.AsBsonDocument.ToCardAssignmentInfo();
        info.Card = cardInfo;
      }

      // A missing, null or non-string PersonKey becomes an empty string.
      var personKeyBson = document.GetValue("PersonKey", BsonValue.Create(string.Empty));
      info.PersonKey = personKeyBson.IsBsonNull || !personKeyBson.IsString ? string.Empty : personKeyBson.AsString;

      return info;
    }

    public static HolidayDayInfo ToHolidayDayInfo(this BsonDocument document)
    {
      if (document.IsBsonNull)
        return null;

      try
      {
        return BsonSerializer.Deserialize<HolidayDayInfo>(document);
      }
      catch (Exception)
      {}

      var info = new HolidayDayInfo();
      var baseInfo = document.ToBaseInfo();
      info.Key = baseInfo.Key;
      info.CommonName = baseInfo.CommonName;
      info.InFolderHref = baseInfo.InFolderHref;
      info.InFolderKey = baseInfo.InFolderKey;
      info.Href = baseInfo.Href;
      info.Links = baseInfo.Links;
      info.ObjectLinks = document["ObjectLinks"].AsBsonArray.ToObjectLinkItems();

      // A missing, null or non-Int32 HolidayExceptionType falls back to Holiday.
      var hexTypeBson = document.GetValue("HolidayExceptionType", BsonValue.Create((int)HolidayExceptionTypes.Holiday));
      info.HolidayExceptionType = (HolidayExceptionTypes)(hexTypeBson.IsBsonNull || !hexTypeBson.IsInt32 ? (int)HolidayExceptionTypes.Holiday : hexTypeBson.AsInt32);
      // Missing fields default to 0, false and DateTime.MinValue. A field that is present but of
      // another BSON type makes the As conversions throw.
      info.ForDays = document.GetValue("ForDays", BsonValue.Create(0)).AsInt32;
      info.IsSpecialDay = document.GetValue("IsSpecialDay", BsonValue.Create(false)).AsBoolean;
      info.DayOfHoliday = document.GetValue("DayOfHoliday", BsonValue.Create(DateTime.MinValue)).ToUniversalTime();

      return info;
    }

    public static string FormatFriendlyText(global::Dorvevia.ScpdNet.Wrapper.SCPReplyMessage reply)
    {
      // The friendly text comes from GetTranInfo, which is given the reply's transaction type and
      // code.
      return GetTranInfo(reply.tran.tran_type, reply.tran.tran_code);
    }
  }
}
