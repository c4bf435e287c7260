/*
 * Converts stored MongoDB documents into access-level and card-assignment models, and turns
 * TZ-style strings into TimeZoneHelper objects with daylight rules. Both document converters first
 * try the BSON serializer and, if it throws, rebuild the model field by field from the raw
 * document. Time zone parsing goes through a shared TimeZonesDictionary cache keyed by the input
 * string, so repeat calls for a parsed string return the same helper. Controller battery status
 * bits are decoded into two display words.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Text.RegularExpressions;
using MongoDB.Bson;
using System.Collections.Generic;
using Lanmerel.Keep.WebApi.Model;

namespace Lanmerel.Keep.Dorvevia
{
  internal static partial class DataHelpers
  {
    /// <summary>
    /// Returns an empty AccessLevelInfo for a null source. The manual path reads Index, Key and
    /// AccessLevelEntries with the indexer, so those keys must exist; only EscortType falls back,
    /// to 0, when it is missing.
    /// </summary>
    public static AccessLevelInfo ToAccessLevelInfo(this BsonDocument source)
    {
      var model = new AccessLevelInfo();

      if (source != null)
      {
        try
        {
          // When deserialization throws, model still holds the empty instance created above, and
          // the fields below are filled in on it.
          model = MongoDB.Bson.Serialization.BsonSerializer.Deserialize<AccessLevelInfo>(source);
          return model;
        }
        catch (Exception)
        {
        };

        //Assign Actual Values
        model.Index = source["Index"].AsInt32;
        model.Key = source["Key"].AsString;
        if (!source["AccessLevelEntries"].IsBsonNull)
        {
          // Each entry's four string fields map BSON null to C# null; any other non-string value
          // makes AsString throw.
          var levelItems = source["AccessLevelEntries"].AsBsonArray.Select(item => new AccessLevelEntryItem
          {
            ReaderCommonName = item["ReaderCommonName"].IsBsonNull ? null : item["ReaderCommonName"].AsString,
            ReaderId = item["ReaderId"].IsBsonNull ? null : item["ReaderId"].AsString,
            ScheduleCommonName = item["ScheduleCommonName"].IsBsonNull ? null : item["ScheduleCommonName"].AsString,
            ScheduleId = item["ScheduleId"].IsBsonNull ? null : item["ScheduleId"].AsString
          }).ToList();


          model.AccessLevelEntries = levelItems.ToArray();
        }
        model.EscortType = (EscortTypes)source.GetValue("EscortType", BsonInt32.Create(0)).AsInt32;
      }
       
      return model;
    }




    /// <summary>
    /// Parses a POSIX-style TZ string such as EST5EDT,M3.2.0/2,M11.1.0/2. Blank input yields UTC
    /// and is not cached.
    /// </summary>
    public static TimeZoneHelper GetTimeZoneHelper(this string tz)
    {
      if (string.IsNullOrWhiteSpace(tz))
      {
        return new TimeZoneHelper(TimeZoneInfo.Utc, new TimeZoneInfo.TransitionTime(), new TimeZoneInfo.TransitionTime());
      }

      TimeZoneHelper tzn;
      if (!TimeZonesDictionary.TryGetValue(tz, out tzn))
      {
        // This is the result when the regex fails: local time with empty transitions, returned
        // without caching, so the same string is parsed again on each call.
        tzn = new TimeZoneHelper(TimeZoneInfo.Local, new TimeZoneInfo.TransitionTime(), new TimeZoneInfo.TransitionTime());
        var regex = Regex.Match(tz, @"((?<TzSet>(?<Id>(?<ST>[a-zA-Z]+)(?<Offset>(-?\d{1,2}(:\d{1,2})?))((?<DT>[a-zA-Z]+))?)(,M)?(?<StartMonth>\d{1,2})?(\.)?(?<StartWeek>\d{1,2})?(\.)?(?<StartDayOfWeek>\d{1,2})?/?(?<StartHour>\d{1,2}(:\d{1,2})?)?(,M)?(?<EndMonth>\d{1,2})?(\.)?(?<EndWeek>\d{1,2})?(\.)?(?<EndDayOfWeek>\d{1,2})?/?(?<EndHour>\d{1,2}(:\d{1,2})?)?))$");
        if (regex.Success)
        {
          var stName = regex.Groups["Id"].Value;
          TimeSpan offSet;
          // The offset is whole hours, or hours:minutes parsed as a TimeSpan. EST5EDT gives 5
          // hours, and 5:30 gives 5h30m.
          if (regex.Groups["Offset"].Value.Contains(":"))
            offSet = TimeSpan.Parse(regex.Groups["Offset"].Value);
          else
            offSet = new TimeSpan(int.Parse(regex.Groups["Offset"].Value), 0, 0);

          // Daylight rules are built only when both a start and an end month appear. Otherwise the
          // zone has no adjustment rule.
          if (regex.Groups["StartMonth"].Value != string.Empty && regex.Groups["EndMonth"].Value != string.Empty)
          {
            TimeSpan startTime;
            if (regex.Groups["StartHour"].Value == string.Empty)
            {
              // A missing transition time defaults to 02:00, and the same holds for the end time
              // below.
              startTime = new TimeSpan(2, 0, 0);
            }
            else
            {
              if (regex.Groups["StartHour"].Value.Contains(":"))
                startTime = TimeSpan.Parse(regex.Groups["StartHour"].Value);
              else
              {
                startTime = new TimeSpan(int.Parse(regex.Groups["StartHour"].Value), 0, 0);
              }
            }
            TimeSpan endTime;
            if (regex.Groups["EndHour"].Value == string.Empty)
            {
              endTime = new TimeSpan(2, 0, 0);
            }
            else
            {
              if (regex.Groups["EndHour"].Value.Contains(":"))
                endTime = TimeSpan.Parse(regex.Groups["EndHour"].Value);
              else
              {
                endTime = new TimeSpan(int.Parse(regex.Groups["EndHour"].Value), 0, 0);
              }
            }

            // The floating rule takes a month, a week of the month and a weekday number, with 0 as
            // Sunday through the DayOfWeek cast. M3.2.0/2 means 02:00 on the second Sunday of
            // March.
            var start = TimeZoneInfo.TransitionTime.CreateFloatingDateRule(new DateTime(1, 1, 1, startTime.Hours, startTime.Minutes, 0), int.Parse(regex.Groups["StartMonth"].Value), int.Parse(regex.Groups["StartWeek"].Value), (DayOfWeek)int.Parse(regex.Groups["StartDayOfWeek"].Value));
            var end = TimeZoneInfo.TransitionTime.CreateFloatingDateRule(new DateTime(1, 1, 1, endTime.Hours, endTime.Minutes, 0), int.Parse(regex.Groups["EndMonth"].Value), int.Parse(regex.Groups["EndWeek"].Value), (DayOfWeek)int.Parse(regex.Groups["EndDayOfWeek"].Value));
            // The rule covers all dates and shifts the clock by exactly one hour.
            var rule = TimeZoneInfo.AdjustmentRule.CreateAdjustmentRule(DateTime.MinValue.Date, DateTime.MaxValue.Date, new TimeSpan(1, 0, 0), start, end);
            // The offset is negated because TZ strings count hours west of UTC as positive, so
            // EST5 becomes UTC-05:00. The Id and display name are both the full ST, offset and DT
            // text, for example EST5EDT.
            var timezone = TimeZoneInfo.CreateCustomTimeZone(stName, -offSet, stName, regex.Groups["ST"].Value, regex.Groups["DT"].Value, new[] { rule });
            tzn.TimeZone = timezone;
            tzn.StartTransitionTime = start;
            tzn.EndTransitionTime = end;
          }
          else
          {
            var timezone = TimeZoneInfo.CreateCustomTimeZone(stName, -offSet, stName, regex.Groups["ST"].Value, regex.Groups["DT"].Value, null);
            tzn.TimeZone = timezone;
          }

          // TryAdd keeps any entry another caller already stored, while this call still returns
          // its own helper.
          TimeZonesDictionary.TryAdd(tz, tzn);

          return tzn;
        }
      }
      return tzn;
    }


    public static string[] GetControllerBatteryStatus(short status)
    {
      // Only the low three bits count. Values 0, 1 and 2 map as listed, and every value from 3 to
      // 7 reads Active, Low. For example, status 10 gives 10 & 7 = 2, which is Inactive and Low.
      switch (status & 7)
      {
        case 0:
          return new[] { "Inactive", "Good" };
        case 1:
          return new[] { "Active", "Good" };
        case 2:
          return new[] { "Inactive", "Low" };
        default:
          return new[] { "Active", "Low" };
      }
    }

    public static CardAssignmentInfo ToCardAssignmentInfo(this BsonDocument document)
    {
      CardAssignmentInfo model = null;
      // A document equal to BsonNull.Value yields null instead of a model.
      if (document != BsonNull.Value)
      {

        try
        {
          model = MongoDB.Bson.Serialization.BsonSerializer.Deserialize<CardAssignmentInfo>(document);
          return model;
        }
        catch (Exception)
        {
        }


        // In this mapping, Key, Href and PinCode accept BSON null. OriginalUseCount is null when
        // absent, and CurrentUseCount is 0 when absent. All other fields must be present with the
        // expected BSON types.
        model = new CardAssignmentInfo
        {
          ActiveOn = document["ActiveOn"].ToUniversalTime(),
          ExpiresOn = document["ExpiresOn"].ToUniversalTime(),
          Key = document["Key"].IsBsonNull ? null : document["Key"].AsString,
          Href = document["Href"].IsBsonNull ? null : document["Href"].AsString,
          EncodedCardNumber = document["EncodedCardNumber"].AsInt64,
          DisplayCardNumber = document["DisplayCardNumber"].AsString,
          PinCode = document["PinCode"].IsBsonNull ? null : document["PinCode"].AsString,
          AntiPassbackExempt = document["AntiPassbackExempt"].AsBoolean,
          ExtendedAccess = document["ExtendedAccess"].AsBoolean,
          PinExempt = document["PinExempt"].AsBoolean,
          IsDisabled = document["IsDisabled"].AsBoolean,
          ManagerLevel = document["ManagerLevel"].AsInt32,
          OriginalUseCount = document.GetValue("OriginalUseCount", BsonNull.Value).AsNullableInt32,
          CurrentUseCount = document.GetValue("CurrentUseCount", BsonInt32.Create(0)).AsInt32,


        };
      }

      return model;
    }

  }
}
