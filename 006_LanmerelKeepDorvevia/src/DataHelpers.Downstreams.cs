/*
 * Turns a stored BsonDocument into a DorveviaDownstreamInfo or one of the derived types named in
 * the switch. The whole document goes to the MongoDB BSON serializer first, and that result is
 * returned whenever the call succeeds. Only when it throws does the code read the "_t"
 * discriminator and build the object key by key. Every listed branch reads the same eleven common
 * keys, and a few also read network or credential keys that fall back to defaults when absent. An
 * unrecognised discriminator gives a bare base object with SioNumber -1, and errors raised during
 * manual mapping are not caught here.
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
        public static DorveviaDownstreamInfo ToDorveviaDownstreamInfo(this BsonDocument source)
        {
            // Any exception from the serializer, of whatever type, is thrown away, and control
            // falls through to the manual mapping. A document the class map rejects therefore
            // still gets a second attempt. When deserialization succeeds, the method returns at
            // once and nothing below runs. Changes to the switch affect only documents the
            // serializer rejects, and the first failure is not kept anywhere.
            try { return BsonSerializer.Deserialize<DorveviaDownstreamInfo>(source); }
            catch (Exception) { /*swallow and contine*/ }

            // "_t" is accepted in two shapes. A plain string such as "Mr50Info" is used as it
            // stands. For an array such as ["DorveviaDownstreamInfo", "Mr52Info"], LINQ Last()
            // picks "Mr52Info". An absent "_t" throws KeyNotFoundException, and an empty array
            // makes Last() throw InvalidOperationException. A non-string last element, or a "_t"
            // of any other BSON type, throws InvalidCastException. None of these is caught.
            var type = source["_t"].IsBsonArray ? source["_t"].AsBsonArray.Last().AsString : source["_t"].AsString;

            // A C# string switch compares ordinally and is case-sensitive. So "mr52info", or a
            // name with a trailing space, reaches default rather than the Mr52Info branch. Each
            // case builds and returns a new object, and no case falls through to another. A
            // derived type with no case here comes back as the default base object whenever the
            // serializer rejects its document.
            switch (type)
            {
                // DriverNumber, PanelAddress and SioNumber are read with the indexer and AsInt32,
                // so each must be present and stored as a BSON Int32. A value stored as Int64, as
                // BsonNull, or as a whole double such as 3.0 makes AsInt32 throw
                // InvalidCastException. This branch and all the others share this rule.
                case "Ep1501OnBoardInfo":
                    // The initializer assigns properties in the order written, and the object is
                    // returned only after every assignment succeeds. If PanelAddress is missing,
                    // for example, KeyNotFoundException propagates and the partly filled
                    // Ep1501OnBoardInfo never reaches the caller.
                    return new Ep1501OnBoardInfo()
                           {
                               DriverNumber = source["DriverNumber"].AsInt32,
                               PanelAddress = source["PanelAddress"].AsInt32,
                               SioNumber = source["SioNumber"].AsInt32,
                               Version = source["Version"].IsBsonNull ? null : source["Version"].AsString,
                               Key = source["Key"].IsBsonNull ? null : source["Key"].AsString,
                               CommonName = source["CommonName"].IsBsonNull ? null : source["CommonName"].AsString,
                               InFolderHref = source["InFolderHref"].IsBsonNull ? null : source["InFolderHref"].AsString,
                               InFolderKey = source["InFolderKey"].IsBsonNull ? null : source["InFolderKey"].AsString,
                               Href = source["Href"].IsBsonNull ? null : source["Href"].AsString,
                               Links = source["Links"].IsBsonNull ? new List<Link>() : ToLinks(source["Links"].AsBsonArray),
                               ObjectLinks = source["ObjectLinks"].IsBsonNull ? new ObjectLinkItem[0] : ToObjectLinkItems(source["ObjectLinks"].AsBsonArray)
                           };

                // Version, Key, CommonName, InFolderHref, InFolderKey and Href each have three
                // outcomes. A BsonNull value becomes C# null, and a string such as "1.2" is copied
                // unchanged. An absent key throws KeyNotFoundException, because the indexer runs
                // before IsBsonNull is tested. A number stored under one of these keys makes
                // AsString throw InvalidCastException.
                case "Ep1502OnBoardInfo":
                    // The value comes back through the DorveviaDownstreamInfo return type. Callers
                    // see only base members unless they test for or cast to Ep1502OnBoardInfo.
                    return new Ep1502OnBoardInfo()
                           {
                               DriverNumber = source["DriverNumber"].AsInt32,
                               PanelAddress = source["PanelAddress"].AsInt32,
                               SioNumber = source["SioNumber"].AsInt32,
                               Version = source["Version"].IsBsonNull ? null : source["Version"].AsString,
                               Key = source["Key"].IsBsonNull ? null : source["Key"].AsString,
                               CommonName = source["CommonName"].IsBsonNull ? null : source["CommonName"].AsString,
                               InFolderHref = source["InFolderHref"].IsBsonNull ? null : source["InFolderHref"].AsString,
                               InFolderKey = source["InFolderKey"].IsBsonNull ? null : source["InFolderKey"].AsString,
                               Href = source["Href"].IsBsonNull ? null : source["Href"].AsString,
                               Links = source["Links"].IsBsonNull ? new List<Link>() : ToLinks(source["Links"].AsBsonArray),
                               ObjectLinks = source["ObjectLinks"].IsBsonNull ? new ObjectLinkItem[0] : ToObjectLinkItems(source["ObjectLinks"].AsBsonArray)
                           };

                // Links treats null differently from the string keys. A BsonNull value becomes a
                // new empty List<Link> rather than null, and a BSON array is handed to ToLinks. A
                // value that is neither null nor an array, such as a string, makes AsBsonArray
                // throw InvalidCastException. An absent "Links" key throws KeyNotFoundException.
                case "Mr52Info":
                    return new Mr52Info()
                           {
                               DriverNumber = source["DriverNumber"].AsInt32,
                               PanelAddress = source["PanelAddress"].AsInt32,
                               SioNumber = source["SioNumber"].AsInt32,
                               Version = source["Version"].IsBsonNull ? null : source["Version"].AsString,
                               Key = source["Key"].IsBsonNull ? null : source["Key"].AsString,
                               CommonName = source["CommonName"].IsBsonNull ? null : source["CommonName"].AsString,
                               InFolderHref = source["InFolderHref"].IsBsonNull ? null : source["InFolderHref"].AsString,
                               InFolderKey = source["InFolderKey"].IsBsonNull ? null : source["InFolderKey"].AsString,
                               Href = source["Href"].IsBsonNull ? null : source["Href"].AsString,
                               Links = source["Links"].IsBsonNull ? new List<Link>() : ToLinks(source["Links"].AsBsonArray),
                               ObjectLinks = source["ObjectLinks"].IsBsonNull ? new ObjectLinkItem[0] : ToObjectLinkItems(source["ObjectLinks"].AsBsonArray)
                           };

                // ObjectLinks works the same way but produces an array. BsonNull gives a
                // zero-length ObjectLinkItem array, and a BSON array goes through
                // ToObjectLinkItems. A stored null therefore never leaves ObjectLinks null, and
                // the default branch also sets it to an empty array.
                case "Mr50Info":
                    return new Mr50Info()
                           {
                               DriverNumber = source["DriverNumber"].AsInt32,
                               PanelAddress = source["PanelAddress"].AsInt32,
                               SioNumber = source["SioNumber"].AsInt32,
                               Version = source["Version"].IsBsonNull ? null : source["Version"].AsString,
                               Key = source["Key"].IsBsonNull ? null : source["Key"].AsString,
                               CommonName = source["CommonName"].IsBsonNull ? null : source["CommonName"].AsString,
                               InFolderHref = source["InFolderHref"].IsBsonNull ? null : source["InFolderHref"].AsString,
                               InFolderKey = source["InFolderKey"].IsBsonNull ? null : source["InFolderKey"].AsString,
                               Href = source["Href"].IsBsonNull ? null : source["Href"].AsString,
                               Links = source["Links"].IsBsonNull ? new List<Link>() : ToLinks(source["Links"].AsBsonArray),
                               ObjectLinks = source["ObjectLinks"].IsBsonNull ? new ObjectLinkItem[0] : ToObjectLinkItems(source["ObjectLinks"].AsBsonArray)
                           };

                // Mr16InInfo is built from exactly the eleven common keys. Any other keys in the
                // document, whatever their names, are ignored by this manual path.
                case "Mr16InInfo":
                    return new Mr16InInfo()
                           {
                               DriverNumber = source["DriverNumber"].AsInt32,
                               PanelAddress = source["PanelAddress"].AsInt32,
                               SioNumber = source["SioNumber"].AsInt32,
                               Version = source["Version"].IsBsonNull ? null : source["Version"].AsString,
                               Key = source["Key"].IsBsonNull ? null : source["Key"].AsString,
                               CommonName = source["CommonName"].IsBsonNull ? null : source["CommonName"].AsString,
                               InFolderHref = source["InFolderHref"].IsBsonNull ? null : source["InFolderHref"].AsString,
                               InFolderKey = source["InFolderKey"].IsBsonNull ? null : source["InFolderKey"].AsString,
                               Href = source["Href"].IsBsonNull ? null : source["Href"].AsString,
                               Links = source["Links"].IsBsonNull ? new List<Link>() : ToLinks(source["Links"].AsBsonArray),
                               ObjectLinks = source["ObjectLinks"].IsBsonNull ? new ObjectLinkItem[0] : ToObjectLinkItems(source["ObjectLinks"].AsBsonArray)
                           };

                // Each time the Links or ObjectLinks fallback runs, it creates a new empty
                // collection. Two objects built from documents with null Links therefore do not
                // share a list, and adding to one leaves the other unchanged.
                case "Mr16OutInfo":
                    return new Mr16OutInfo()
                           {
                               DriverNumber = source["DriverNumber"].AsInt32,
                               PanelAddress = source["PanelAddress"].AsInt32,
                               SioNumber = source["SioNumber"].AsInt32,
                               Version = source["Version"].IsBsonNull ? null : source["Version"].AsString,
                               Key = source["Key"].IsBsonNull ? null : source["Key"].AsString,
                               CommonName = source["CommonName"].IsBsonNull ? null : source["CommonName"].AsString,
                               InFolderHref = source["InFolderHref"].IsBsonNull ? null : source["InFolderHref"].AsString,
                               InFolderKey = source["InFolderKey"].IsBsonNull ? null : source["InFolderKey"].AsString,
                               Href = source["Href"].IsBsonNull ? null : source["Href"].AsString,
                               Links = source["Links"].IsBsonNull ? new List<Link>() : ToLinks(source["Links"].AsBsonArray),
                               ObjectLinks = source["ObjectLinks"].IsBsonNull ? new ObjectLinkItem[0] : ToObjectLinkItems(source["ObjectLinks"].AsBsonArray)
                           };

                // Mr51EInfo also reads AddressingMode, HostName, IpAddress and MacAddress through
                // GetValue with a default. These four may be absent, unlike the common keys
                // beneath them, which must all exist. Only the exact string "Mr51EInfo" reaches
                // this branch. Rim2EInfo reads the same four extra keys.
                case "Mr51EInfo":
                    // An absent AddressingMode supplies BsonInt32 0, which becomes
                    // (AddressingModes)0. A stored 2 becomes (AddressingModes)2, and the cast
                    // never checks that the enum defines the value. GetValue uses its default only
                    // when a key is absent. A present BsonNull is returned as is, so AsInt32 or
                    // AsString throws. HostName, IpAddress and MacAddress get no null-to-null
                    // mapping.
                    return new Mr51EInfo()
                           {
                               AddressingMode = (AddressingModes)source.GetValue("AddressingMode", BsonValue.Create(0)).AsInt32,
                               HostName = source.GetValue("HostName", BsonValue.Create(string.Empty)).AsString,
                               IpAddress = source.GetValue("IpAddress", BsonValue.Create(string.Empty)).AsString,
                               MacAddress = source.GetValue("MacAddress", BsonValue.Create(string.Empty)).AsString,

                               DriverNumber = source["DriverNumber"].AsInt32,
                               PanelAddress = source["PanelAddress"].AsInt32,
                               SioNumber = source["SioNumber"].AsInt32,
                               Version = source["Version"].IsBsonNull ? null : source["Version"].AsString,
                               Key = source["Key"].IsBsonNull ? null : source["Key"].AsString,
                               CommonName = source["CommonName"].IsBsonNull ? null : source["CommonName"].AsString,
                               InFolderHref = source["InFolderHref"].IsBsonNull ? null : source["InFolderHref"].AsString,
                               InFolderKey = source["InFolderKey"].IsBsonNull ? null : source["InFolderKey"].AsString,
                               Href = source["Href"].IsBsonNull ? null : source["Href"].AsString,
                               Links = source["Links"].IsBsonNull ? new List<Link>() : ToLinks(source["Links"].AsBsonArray),
                               ObjectLinks = source["ObjectLinks"].IsBsonNull ? new ObjectLinkItem[0] : ToObjectLinkItems(source["ObjectLinks"].AsBsonArray)
                           };

                // SioNumber, DriverNumber and PanelAddress get no range check, so zero and
                // negative numbers are copied as stored. A stored SioNumber of -1 gives the same
                // value the default branch assigns, so SioNumber alone cannot tell an
                // Ep4502OnBoardInfo apart from an unrecognised document.
                case "Ep4502OnBoardInfo":
                    return new Ep4502OnBoardInfo()
                           {
                               DriverNumber = source["DriverNumber"].AsInt32,
                               PanelAddress = source["PanelAddress"].AsInt32,
                               SioNumber = source["SioNumber"].AsInt32,
                               Version = source["Version"].IsBsonNull ? null : source["Version"].AsString,
                               Key = source["Key"].IsBsonNull ? null : source["Key"].AsString,
                               CommonName = source["CommonName"].IsBsonNull ? null : source["CommonName"].AsString,
                               InFolderHref = source["InFolderHref"].IsBsonNull ? null : source["InFolderHref"].AsString,
                               InFolderKey = source["InFolderKey"].IsBsonNull ? null : source["InFolderKey"].AsString,
                               Href = source["Href"].IsBsonNull ? null : source["Href"].AsString,
                               Links = source["Links"].IsBsonNull ? new List<Link>() : ToLinks(source["Links"].AsBsonArray),
                               ObjectLinks = source["ObjectLinks"].IsBsonNull ? new ObjectLinkItem[0] : ToObjectLinkItems(source["ObjectLinks"].AsBsonArray)
                           };

                // An empty BSON array is not treated like null. "Links": [] still calls ToLinks,
                // and "ObjectLinks": [] still calls ToObjectLinkItems. The empty-collection
                // fallbacks apply only to BsonNull.
                case "FnM510InInfo":
                    return new FnM510InInfo()
                           {
                               DriverNumber = source["DriverNumber"].AsInt32,
                               PanelAddress = source["PanelAddress"].AsInt32,
                               SioNumber = source["SioNumber"].AsInt32,
                               Version = source["Version"].IsBsonNull ? null : source["Version"].AsString,
                               Key = source["Key"].IsBsonNull ? null : source["Key"].AsString,
                               CommonName = source["CommonName"].IsBsonNull ? null : source["CommonName"].AsString,
                               InFolderHref = source["InFolderHref"].IsBsonNull ? null : source["InFolderHref"].AsString,
                               InFolderKey = source["InFolderKey"].IsBsonNull ? null : source["InFolderKey"].AsString,
                               Href = source["Href"].IsBsonNull ? null : source["Href"].AsString,
                               Links = source["Links"].IsBsonNull ? new List<Link>() : ToLinks(source["Links"].AsBsonArray),
                               ObjectLinks = source["ObjectLinks"].IsBsonNull ? new ObjectLinkItem[0] : ToObjectLinkItems(source["ObjectLinks"].AsBsonArray)
                           };

                // Version is nullable in the result but still required in the document. A
                // FnM52RpInfo document with "Version": null maps to null, while one with no
                // Version key throws before the object is returned.
                case "FnM52RpInfo":
                    return new FnM52RpInfo()
                           {
                               DriverNumber = source["DriverNumber"].AsInt32,
                               PanelAddress = source["PanelAddress"].AsInt32,
                               SioNumber = source["SioNumber"].AsInt32,
                               Version = source["Version"].IsBsonNull ? null : source["Version"].AsString,
                               Key = source["Key"].IsBsonNull ? null : source["Key"].AsString,
                               CommonName = source["CommonName"].IsBsonNull ? null : source["CommonName"].AsString,
                               InFolderHref = source["InFolderHref"].IsBsonNull ? null : source["InFolderHref"].AsString,
                               InFolderKey = source["InFolderKey"].IsBsonNull ? null : source["InFolderKey"].AsString,
                               Href = source["Href"].IsBsonNull ? null : source["Href"].AsString,
                               Links = source["Links"].IsBsonNull ? new List<Link>() : ToLinks(source["Links"].AsBsonArray),
                               ObjectLinks = source["ObjectLinks"].IsBsonNull ? new ObjectLinkItem[0] : ToObjectLinkItems(source["ObjectLinks"].AsBsonArray)
                           };

                // Links is assigned before ObjectLinks. If ToLinks throws, ToObjectLinkItems is
                // never called for that document, and the exception leaves the method.
                case "FnM52SrpInfo":
                    return new FnM52SrpInfo()
                           {
                               DriverNumber = source["DriverNumber"].AsInt32,
                               PanelAddress = source["PanelAddress"].AsInt32,
                               SioNumber = source["SioNumber"].AsInt32,
                               Version = source["Version"].IsBsonNull ? null : source["Version"].AsString,
                               Key = source["Key"].IsBsonNull ? null : source["Key"].AsString,
                               CommonName = source["CommonName"].IsBsonNull ? null : source["CommonName"].AsString,
                               InFolderHref = source["InFolderHref"].IsBsonNull ? null : source["InFolderHref"].AsString,
                               InFolderKey = source["InFolderKey"].IsBsonNull ? null : source["InFolderKey"].AsString,
                               Href = source["Href"].IsBsonNull ? null : source["Href"].AsString,
                               Links = source["Links"].IsBsonNull ? new List<Link>() : ToLinks(source["Links"].AsBsonArray),
                               ObjectLinks = source["ObjectLinks"].IsBsonNull ? new ObjectLinkItem[0] : ToObjectLinkItems(source["ObjectLinks"].AsBsonArray)
                           };

                // "FnM516DoInfo" and the next case, "FnM516DorInfo", differ only in their final
                // letters. Because the match is exact, each document reaches only its own branch,
                // and a "_t" of "FnM516DoInfo" never produces a FnM516DorInfo.
                case "FnM516DoInfo":
                    return new FnM516DoInfo()
                           {
                               DriverNumber = source["DriverNumber"].AsInt32,
                               PanelAddress = source["PanelAddress"].AsInt32,
                               SioNumber = source["SioNumber"].AsInt32,
                               Version = source["Version"].IsBsonNull ? null : source["Version"].AsString,
                               Key = source["Key"].IsBsonNull ? null : source["Key"].AsString,
                               CommonName = source["CommonName"].IsBsonNull ? null : source["CommonName"].AsString,
                               InFolderHref = source["InFolderHref"].IsBsonNull ? null : source["InFolderHref"].AsString,
                               InFolderKey = source["InFolderKey"].IsBsonNull ? null : source["InFolderKey"].AsString,
                               Href = source["Href"].IsBsonNull ? null : source["Href"].AsString,
                               Links = source["Links"].IsBsonNull ? new List<Link>() : ToLinks(source["Links"].AsBsonArray),
                               ObjectLinks = source["ObjectLinks"].IsBsonNull ? new ObjectLinkItem[0] : ToObjectLinkItems(source["ObjectLinks"].AsBsonArray)
                           };

                // InFolderHref and InFolderKey are read independently. A document may give one as
                // a string and the other as null, and the result keeps that combination, because
                // nothing here checks that they agree.
                case "FnM516DorInfo":
                    return new FnM516DorInfo()
                           {
                               DriverNumber = source["DriverNumber"].AsInt32,
                               PanelAddress = source["PanelAddress"].AsInt32,
                               SioNumber = source["SioNumber"].AsInt32,
                               Version = source["Version"].IsBsonNull ? null : source["Version"].AsString,
                               Key = source["Key"].IsBsonNull ? null : source["Key"].AsString,
                               CommonName = source["CommonName"].IsBsonNull ? null : source["CommonName"].AsString,
                               InFolderHref = source["InFolderHref"].IsBsonNull ? null : source["InFolderHref"].AsString,
                               InFolderKey = source["InFolderKey"].IsBsonNull ? null : source["InFolderKey"].AsString,
                               Href = source["Href"].IsBsonNull ? null : source["Href"].AsString,
                               Links = source["Links"].IsBsonNull ? new List<Link>() : ToLinks(source["Links"].AsBsonArray),
                               ObjectLinks = source["ObjectLinks"].IsBsonNull ? new ObjectLinkItem[0] : ToObjectLinkItems(source["ObjectLinks"].AsBsonArray)
                           };

                // An empty string is kept as an empty string. "CommonName": "" yields CommonName
                // == "", not null, because only BsonNull is turned into null.
                case "FnM58RpInfo":
                    return new FnM58RpInfo()
                           {
                               DriverNumber = source["DriverNumber"].AsInt32,
                               PanelAddress = source["PanelAddress"].AsInt32,
                               SioNumber = source["SioNumber"].AsInt32,
                               Version = source["Version"].IsBsonNull ? null : source["Version"].AsString,
                               Key = source["Key"].IsBsonNull ? null : source["Key"].AsString,
                               CommonName = source["CommonName"].IsBsonNull ? null : source["CommonName"].AsString,
                               InFolderHref = source["InFolderHref"].IsBsonNull ? null : source["InFolderHref"].AsString,
                               InFolderKey = source["InFolderKey"].IsBsonNull ? null : source["InFolderKey"].AsString,
                               Href = source["Href"].IsBsonNull ? null : source["Href"].AsString,
                               Links = source["Links"].IsBsonNull ? new List<Link>() : ToLinks(source["Links"].AsBsonArray),
                               ObjectLinks = source["ObjectLinks"].IsBsonNull ? new ObjectLinkItem[0] : ToObjectLinkItems(source["ObjectLinks"].AsBsonArray)
                           };

                // The underscore is part of the match, so a "_t" of "FnM52KInfo" or "FnM5-2KInfo"
                // falls to default instead of building an FnM5_2KInfo.
                case "FnM5_2KInfo":
                    return new FnM5_2KInfo()
                           {
                               DriverNumber = source["DriverNumber"].AsInt32,
                               PanelAddress = source["PanelAddress"].AsInt32,
                               SioNumber = source["SioNumber"].AsInt32,
                               Version = source["Version"].IsBsonNull ? null : source["Version"].AsString,
                               Key = source["Key"].IsBsonNull ? null : source["Key"].AsString,
                               CommonName = source["CommonName"].IsBsonNull ? null : source["CommonName"].AsString,
                               InFolderHref = source["InFolderHref"].IsBsonNull ? null : source["InFolderHref"].AsString,
                               InFolderKey = source["InFolderKey"].IsBsonNull ? null : source["InFolderKey"].AsString,
                               Href = source["Href"].IsBsonNull ? null : source["Href"].AsString,
                               Links = source["Links"].IsBsonNull ? new List<Link>() : ToLinks(source["Links"].AsBsonArray),
                               ObjectLinks = source["ObjectLinks"].IsBsonNull ? new ObjectLinkItem[0] : ToObjectLinkItems(source["ObjectLinks"].AsBsonArray)
                           };

                // A one-element discriminator array such as ["Pw5K1R1Info"] has that same element
                // as its last one, so it reaches this branch just like the plain string
                // "Pw5K1R1Info".
                case "Pw5K1R1Info":
                    return new Pw5K1R1Info()
                           {
                               DriverNumber = source["DriverNumber"].AsInt32,
                               PanelAddress = source["PanelAddress"].AsInt32,
                               SioNumber = source["SioNumber"].AsInt32,
                               Version = source["Version"].IsBsonNull ? null : source["Version"].AsString,
                               Key = source["Key"].IsBsonNull ? null : source["Key"].AsString,
                               CommonName = source["CommonName"].IsBsonNull ? null : source["CommonName"].AsString,
                               InFolderHref = source["InFolderHref"].IsBsonNull ? null : source["InFolderHref"].AsString,
                               InFolderKey = source["InFolderKey"].IsBsonNull ? null : source["InFolderKey"].AsString,
                               Href = source["Href"].IsBsonNull ? null : source["Href"].AsString,
                               Links = source["Links"].IsBsonNull ? new List<Link>() : ToLinks(source["Links"].AsBsonArray),
                               ObjectLinks = source["ObjectLinks"].IsBsonNull ? new ObjectLinkItem[0] : ToObjectLinkItems(source["ObjectLinks"].AsBsonArray)
                           };

                // Only the properties listed in the initializer are filled. A property added to
                // Pw6K1R2Info later keeps whatever its constructor sets, in documents the
                // serializer rejects, unless a line for it is added here.
                case "Pw6K1R2Info":
                    return new Pw6K1R2Info()
                           {
                               DriverNumber = source["DriverNumber"].AsInt32,
                               PanelAddress = source["PanelAddress"].AsInt32,
                               SioNumber = source["SioNumber"].AsInt32,
                               Version = source["Version"].IsBsonNull ? null : source["Version"].AsString,
                               Key = source["Key"].IsBsonNull ? null : source["Key"].AsString,
                               CommonName = source["CommonName"].IsBsonNull ? null : source["CommonName"].AsString,
                               InFolderHref = source["InFolderHref"].IsBsonNull ? null : source["InFolderHref"].AsString,
                               InFolderKey = source["InFolderKey"].IsBsonNull ? null : source["InFolderKey"].AsString,
                               Href = source["Href"].IsBsonNull ? null : source["Href"].AsString,
                               Links = source["Links"].IsBsonNull ? new List<Link>() : ToLinks(source["Links"].AsBsonArray),
                               ObjectLinks = source["ObjectLinks"].IsBsonNull ? new ObjectLinkItem[0] : ToObjectLinkItems(source["ObjectLinks"].AsBsonArray)
                           };

                // Pw6K1InInfo and Pw6K1OutInfo in the next case read identical keys. The
                // discriminator string alone decides which type is built, and both branches apply
                // the same null and missing-key rules.
                case "Pw6K1InInfo":
                    return new Pw6K1InInfo()
                           {
                               DriverNumber = source["DriverNumber"].AsInt32,
                               PanelAddress = source["PanelAddress"].AsInt32,
                               SioNumber = source["SioNumber"].AsInt32,
                               Version = source["Version"].IsBsonNull ? null : source["Version"].AsString,
                               Key = source["Key"].IsBsonNull ? null : source["Key"].AsString,
                               CommonName = source["CommonName"].IsBsonNull ? null : source["CommonName"].AsString,
                               InFolderHref = source["InFolderHref"].IsBsonNull ? null : source["InFolderHref"].AsString,
                               InFolderKey = source["InFolderKey"].IsBsonNull ? null : source["InFolderKey"].AsString,
                               Href = source["Href"].IsBsonNull ? null : source["Href"].AsString,
                               Links = source["Links"].IsBsonNull ? new List<Link>() : ToLinks(source["Links"].AsBsonArray),
                               ObjectLinks = source["ObjectLinks"].IsBsonNull ? new ObjectLinkItem[0] : ToObjectLinkItems(source["ObjectLinks"].AsBsonArray)
                           };

                // A document that holds "_t": "Pw6K1OutInfo" and nothing else does not reach the
                // return. The first lookup, DriverNumber, throws KeyNotFoundException, so a valid
                // discriminator alone is not enough.
                case "Pw6K1OutInfo":
                    return new Pw6K1OutInfo()
                           {
                               DriverNumber = source["DriverNumber"].AsInt32,
                               PanelAddress = source["PanelAddress"].AsInt32,
                               SioNumber = source["SioNumber"].AsInt32,
                               Version = source["Version"].IsBsonNull ? null : source["Version"].AsString,
                               Key = source["Key"].IsBsonNull ? null : source["Key"].AsString,
                               CommonName = source["CommonName"].IsBsonNull ? null : source["CommonName"].AsString,
                               InFolderHref = source["InFolderHref"].IsBsonNull ? null : source["InFolderHref"].AsString,
                               InFolderKey = source["InFolderKey"].IsBsonNull ? null : source["InFolderKey"].AsString,
                               Href = source["Href"].IsBsonNull ? null : source["Href"].AsString,
                               Links = source["Links"].IsBsonNull ? new List<Link>() : ToLinks(source["Links"].AsBsonArray),
                               ObjectLinks = source["ObjectLinks"].IsBsonNull ? new ObjectLinkItem[0] : ToObjectLinkItems(source["ObjectLinks"].AsBsonArray)
                           };

                // A boolean or string stored under an integer key, for example "SioNumber": "4",
                // makes AsInt32 throw InvalidCastException. No conversion between BSON types is
                // attempted for the common integers.
                case "AperioHubInfo":
                    return new AperioHubInfo()
                           {
                               DriverNumber = source["DriverNumber"].AsInt32,
                               PanelAddress = source["PanelAddress"].AsInt32,
                               SioNumber = source["SioNumber"].AsInt32,
                               Version = source["Version"].IsBsonNull ? null : source["Version"].AsString,
                               Key = source["Key"].IsBsonNull ? null : source["Key"].AsString,
                               CommonName = source["CommonName"].IsBsonNull ? null : source["CommonName"].AsString,
                               InFolderHref = source["InFolderHref"].IsBsonNull ? null : source["InFolderHref"].AsString,
                               InFolderKey = source["InFolderKey"].IsBsonNull ? null : source["InFolderKey"].AsString,
                               Href = source["Href"].IsBsonNull ? null : source["Href"].AsString,
                               Links = source["Links"].IsBsonNull ? new List<Link>() : ToLinks(source["Links"].AsBsonArray),
                               ObjectLinks = source["ObjectLinks"].IsBsonNull ? new ObjectLinkItem[0] : ToObjectLinkItems(source["ObjectLinks"].AsBsonArray)
                           };

                // Key and Href are copied as stored, with no format check. Any string, including
                // one unrelated to InFolderKey or InFolderHref, ends up in the Pim400Info
                // unchanged.
                case "Pim400Info":
                    return new Pim400Info()
                           {
                               DriverNumber = source["DriverNumber"].AsInt32,
                               PanelAddress = source["PanelAddress"].AsInt32,
                               SioNumber = source["SioNumber"].AsInt32,
                               Version = source["Version"].IsBsonNull ? null : source["Version"].AsString,
                               Key = source["Key"].IsBsonNull ? null : source["Key"].AsString,
                               CommonName = source["CommonName"].IsBsonNull ? null : source["CommonName"].AsString,
                               InFolderHref = source["InFolderHref"].IsBsonNull ? null : source["InFolderHref"].AsString,
                               InFolderKey = source["InFolderKey"].IsBsonNull ? null : source["InFolderKey"].AsString,
                               Href = source["Href"].IsBsonNull ? null : source["Href"].AsString,
                               Links = source["Links"].IsBsonNull ? new List<Link>() : ToLinks(source["Links"].AsBsonArray),
                               ObjectLinks = source["ObjectLinks"].IsBsonNull ? new ObjectLinkItem[0] : ToObjectLinkItems(source["ObjectLinks"].AsBsonArray)
                           };

                // Only the last array element of "_t" is used. ["NdeGatewayInfo", "Mr50Info"]
                // builds a Mr50Info, and ["Mr50Info", "NdeGatewayInfo"] builds a NdeGatewayInfo.
                case "NdeGatewayInfo":
                    return new NdeGatewayInfo()
                           {
                               DriverNumber = source["DriverNumber"].AsInt32,
                               PanelAddress = source["PanelAddress"].AsInt32,
                               SioNumber = source["SioNumber"].AsInt32,
                               Version = source["Version"].IsBsonNull ? null : source["Version"].AsString,
                               Key = source["Key"].IsBsonNull ? null : source["Key"].AsString,
                               CommonName = source["CommonName"].IsBsonNull ? null : source["CommonName"].AsString,
                               InFolderHref = source["InFolderHref"].IsBsonNull ? null : source["InFolderHref"].AsString,
                               InFolderKey = source["InFolderKey"].IsBsonNull ? null : source["InFolderKey"].AsString,
                               Href = source["Href"].IsBsonNull ? null : source["Href"].AsString,
                               Links = source["Links"].IsBsonNull ? new List<Link>() : ToLinks(source["Links"].AsBsonArray),
                               ObjectLinks = source["ObjectLinks"].IsBsonNull ? new ObjectLinkItem[0] : ToObjectLinkItems(source["ObjectLinks"].AsBsonArray)
                           };

                // Ac_1PInfo adds only MacAddress, defaulted to an empty string when the key is
                // absent. A "MacAddress": null in the document makes AsString throw, because
                // GetValue returns the stored BsonNull rather than the default.
                case "Ac_1PInfo":
                    return new Ac_1PInfo()
                           {
                               MacAddress = source.GetValue("MacAddress", BsonValue.Create(string.Empty)).AsString,

                               DriverNumber = source["DriverNumber"].AsInt32,
                               PanelAddress = source["PanelAddress"].AsInt32,
                               SioNumber = source["SioNumber"].AsInt32,
                               Version = source["Version"].IsBsonNull ? null : source["Version"].AsString,
                               Key = source["Key"].IsBsonNull ? null : source["Key"].AsString,
                               CommonName = source["CommonName"].IsBsonNull ? null : source["CommonName"].AsString,
                               InFolderHref = source["InFolderHref"].IsBsonNull ? null : source["InFolderHref"].AsString,
                               InFolderKey = source["InFolderKey"].IsBsonNull ? null : source["InFolderKey"].AsString,
                               Href = source["Href"].IsBsonNull ? null : source["Href"].AsString,
                               Links = source["Links"].IsBsonNull ? new List<Link>() : ToLinks(source["Links"].AsBsonArray),
                               ObjectLinks = source["ObjectLinks"].IsBsonNull ? new ObjectLinkItem[0] : ToObjectLinkItems(source["ObjectLinks"].AsBsonArray)
                           };

                // Ac_1Info is matched separately from Ac_1PInfo and reads the same extra key.
                // AddressingMode, HostName and IpAddress are not read for either type, even when
                // the document contains them.
                case "Ac_1Info":
                    return new Ac_1Info()
                           {
                               MacAddress = source.GetValue("MacAddress", BsonValue.Create(string.Empty)).AsString,

                               DriverNumber = source["DriverNumber"].AsInt32,
                               PanelAddress = source["PanelAddress"].AsInt32,
                               SioNumber = source["SioNumber"].AsInt32,
                               Version = source["Version"].IsBsonNull ? null : source["Version"].AsString,
                               Key = source["Key"].IsBsonNull ? null : source["Key"].AsString,
                               CommonName = source["CommonName"].IsBsonNull ? null : source["CommonName"].AsString,
                               InFolderHref = source["InFolderHref"].IsBsonNull ? null : source["InFolderHref"].AsString,
                               InFolderKey = source["InFolderKey"].IsBsonNull ? null : source["InFolderKey"].AsString,
                               Href = source["Href"].IsBsonNull ? null : source["Href"].AsString,
                               Links = source["Links"].IsBsonNull ? new List<Link>() : ToLinks(source["Links"].AsBsonArray),
                               ObjectLinks = source["ObjectLinks"].IsBsonNull ? new ObjectLinkItem[0] : ToObjectLinkItems(source["ObjectLinks"].AsBsonArray)
                           };

                // The document keys read here ("Username" or else "UserName", "Password" or else
                // "Passwrod", "IpAddress") are the exact names looked up in stored documents.
                // Any other spelling in a document is not seen and yields the default "". The key
                // strings and the property names are matched independently, so changing either
                // one affects only that side.
                case "FnNl4Info":
                    // The inner GetValue for "UserName" is evaluated before the outer call,
                    // whether or not "Username" exists. When both keys are present, the value
                    // under "Username" wins. A key that is present but holds BsonNull is returned
                    // as is, so AsString throws InvalidCastException. This holds for Username,
                    // Password and IpAddress.
                    return new FnNl4Info()
                           {
                               Username = source.GetValue("Username", source.GetValue("UserName", BsonValue.Create(""))).AsString,
                               Password = source.GetValue("Password", source.GetValue("Passwrod", BsonValue.Create(string.Empty))).AsString,
                               IpAddress = source.GetValue("IpAddress", BsonValue.Create(string.Empty)).AsString,

                               DriverNumber = source["DriverNumber"].AsInt32,
                               PanelAddress = source["PanelAddress"].AsInt32,
                               SioNumber = source["SioNumber"].AsInt32,
                               Version = source["Version"].IsBsonNull ? null : source["Version"].AsString,
                               Key = source["Key"].IsBsonNull ? null : source["Key"].AsString,
                               CommonName = source["CommonName"].IsBsonNull ? null : source["CommonName"].AsString,
                               InFolderHref = source["InFolderHref"].IsBsonNull ? null : source["InFolderHref"].AsString,
                               InFolderKey = source["InFolderKey"].IsBsonNull ? null : source["InFolderKey"].AsString,
                               Href = source["Href"].IsBsonNull ? null : source["Href"].AsString,
                               Links = source["Links"].IsBsonNull ? new List<Link>() : ToLinks(source["Links"].AsBsonArray),
                               ObjectLinks = source["ObjectLinks"].IsBsonNull ? new ObjectLinkItem[0] : ToObjectLinkItems(source["ObjectLinks"].AsBsonArray)
                           };

                // Zero is accepted for every integer key. A document with "DriverNumber": 0 builds
                // an MS_ACSInfo with DriverNumber 0, indistinguishable from an unset int.
                case "MS_ACSInfo":
                    return new MS_ACSInfo()
                           {
                               DriverNumber = source["DriverNumber"].AsInt32,
                               PanelAddress = source["PanelAddress"].AsInt32,
                               SioNumber = source["SioNumber"].AsInt32,
                               Version = source["Version"].IsBsonNull ? null : source["Version"].AsString,
                               Key = source["Key"].IsBsonNull ? null : source["Key"].AsString,
                               CommonName = source["CommonName"].IsBsonNull ? null : source["CommonName"].AsString,
                               InFolderHref = source["InFolderHref"].IsBsonNull ? null : source["InFolderHref"].AsString,
                               InFolderKey = source["InFolderKey"].IsBsonNull ? null : source["InFolderKey"].AsString,
                               Href = source["Href"].IsBsonNull ? null : source["Href"].AsString,
                               Links = source["Links"].IsBsonNull ? new List<Link>() : ToLinks(source["Links"].AsBsonArray),
                               ObjectLinks = source["ObjectLinks"].IsBsonNull ? new ObjectLinkItem[0] : ToObjectLinkItems(source["ObjectLinks"].AsBsonArray)
                           };

                // A whole number written to the store as Int64, for example PanelAddress 5L, is
                // not Int32, so AsInt32 throws for this branch as for every other. Documents must
                // keep these three keys as 32-bit integers.
                case "MS_I8SInfo":
                    return new MS_I8SInfo()
                           {
                               DriverNumber = source["DriverNumber"].AsInt32,
                               PanelAddress = source["PanelAddress"].AsInt32,
                               SioNumber = source["SioNumber"].AsInt32,
                               Version = source["Version"].IsBsonNull ? null : source["Version"].AsString,
                               Key = source["Key"].IsBsonNull ? null : source["Key"].AsString,
                               CommonName = source["CommonName"].IsBsonNull ? null : source["CommonName"].AsString,
                               InFolderHref = source["InFolderHref"].IsBsonNull ? null : source["InFolderHref"].AsString,
                               InFolderKey = source["InFolderKey"].IsBsonNull ? null : source["InFolderKey"].AsString,
                               Href = source["Href"].IsBsonNull ? null : source["Href"].AsString,
                               Links = source["Links"].IsBsonNull ? new List<Link>() : ToLinks(source["Links"].AsBsonArray),
                               ObjectLinks = source["ObjectLinks"].IsBsonNull ? new ObjectLinkItem[0] : ToObjectLinkItems(source["ObjectLinks"].AsBsonArray)
                           };

                // ToLinks and ToObjectLinkItems run outside the try block above. Any exception
                // they raise for a malformed element is not swallowed and reaches the caller of
                // this method.
                case "MS_R8SInfo":
                    return new MS_R8SInfo()
                           {
                               DriverNumber = source["DriverNumber"].AsInt32,
                               PanelAddress = source["PanelAddress"].AsInt32,
                               SioNumber = source["SioNumber"].AsInt32,
                               Version = source["Version"].IsBsonNull ? null : source["Version"].AsString,
                               Key = source["Key"].IsBsonNull ? null : source["Key"].AsString,
                               CommonName = source["CommonName"].IsBsonNull ? null : source["CommonName"].AsString,
                               InFolderHref = source["InFolderHref"].IsBsonNull ? null : source["InFolderHref"].AsString,
                               InFolderKey = source["InFolderKey"].IsBsonNull ? null : source["InFolderKey"].AsString,
                               Href = source["Href"].IsBsonNull ? null : source["Href"].AsString,
                               Links = source["Links"].IsBsonNull ? new List<Link>() : ToLinks(source["Links"].AsBsonArray),
                               ObjectLinks = source["ObjectLinks"].IsBsonNull ? new ObjectLinkItem[0] : ToObjectLinkItems(source["ObjectLinks"].AsBsonArray)
                           };

                // Lp1501OnBoardInfo and Ep1501OnBoardInfo are separate cases, so the prefix
                // letters decide which derived type is built, even though both read the same keys.
                case "Lp1501OnBoardInfo":
                    return new Lp1501OnBoardInfo()
                           {
                               DriverNumber = source["DriverNumber"].AsInt32,
                               PanelAddress = source["PanelAddress"].AsInt32,
                               SioNumber = source["SioNumber"].AsInt32,
                               Version = source["Version"].IsBsonNull ? null : source["Version"].AsString,
                               Key = source["Key"].IsBsonNull ? null : source["Key"].AsString,
                               CommonName = source["CommonName"].IsBsonNull ? null : source["CommonName"].AsString,
                               InFolderHref = source["InFolderHref"].IsBsonNull ? null : source["InFolderHref"].AsString,
                               InFolderKey = source["InFolderKey"].IsBsonNull ? null : source["InFolderKey"].AsString,
                               Href = source["Href"].IsBsonNull ? null : source["Href"].AsString,
                               Links = source["Links"].IsBsonNull ? new List<Link>() : ToLinks(source["Links"].AsBsonArray),
                               ObjectLinks = source["ObjectLinks"].IsBsonNull ? new ObjectLinkItem[0] : ToObjectLinkItems(source["ObjectLinks"].AsBsonArray)
                           };

                // A document {"_t": "Lp3202OnBoardInfo", "DriverNumber": 1, "PanelAddress": 2,
                // "SioNumber": 3, "Version": null, "Links": null, "ObjectLinks": null, …} gives an
                // Lp3202OnBoardInfo. It has numbers 1, 2 and 3, a null Version, an empty Links
                // list and a zero-length ObjectLinks array. The remaining string keys are still
                // required.
                case "Lp3202OnBoardInfo":
                    return new Lp3202OnBoardInfo()
                           {
                               DriverNumber = source["DriverNumber"].AsInt32,
                               PanelAddress = source["PanelAddress"].AsInt32,
                               SioNumber = source["SioNumber"].AsInt32,
                               Version = source["Version"].IsBsonNull ? null : source["Version"].AsString,
                               Key = source["Key"].IsBsonNull ? null : source["Key"].AsString,
                               CommonName = source["CommonName"].IsBsonNull ? null : source["CommonName"].AsString,
                               InFolderHref = source["InFolderHref"].IsBsonNull ? null : source["InFolderHref"].AsString,
                               InFolderKey = source["InFolderKey"].IsBsonNull ? null : source["InFolderKey"].AsString,
                               Href = source["Href"].IsBsonNull ? null : source["Href"].AsString,
                               Links = source["Links"].IsBsonNull ? new List<Link>() : ToLinks(source["Links"].AsBsonArray),
                               ObjectLinks = source["ObjectLinks"].IsBsonNull ? new ObjectLinkItem[0] : ToObjectLinkItems(source["ObjectLinks"].AsBsonArray)
                           };

                // Lp4502OnBoardInfo is distinct from Ep4502OnBoardInfo. A document whose "_t"
                // carries either name reaches only the matching branch.
                case "Lp4502OnBoardInfo":
                    return new Lp4502OnBoardInfo()
                           {
                               DriverNumber = source["DriverNumber"].AsInt32,
                               PanelAddress = source["PanelAddress"].AsInt32,
                               SioNumber = source["SioNumber"].AsInt32,
                               Version = source["Version"].IsBsonNull ? null : source["Version"].AsString,
                               Key = source["Key"].IsBsonNull ? null : source["Key"].AsString,
                               CommonName = source["CommonName"].IsBsonNull ? null : source["CommonName"].AsString,
                               InFolderHref = source["InFolderHref"].IsBsonNull ? null : source["InFolderHref"].AsString,
                               InFolderKey = source["InFolderKey"].IsBsonNull ? null : source["InFolderKey"].AsString,
                               Href = source["Href"].IsBsonNull ? null : source["Href"].AsString,
                               Links = source["Links"].IsBsonNull ? new List<Link>() : ToLinks(source["Links"].AsBsonArray),
                               ObjectLinks = source["ObjectLinks"].IsBsonNull ? new ObjectLinkItem[0] : ToObjectLinkItems(source["ObjectLinks"].AsBsonArray)
                           };

                // Key strings here are literals. Renaming a property of Pro32R1Info leaves this
                // branch reading the old key, while the serializer path above follows whatever its
                // class map uses.
                case "Pro32R1Info":
                    return new Pro32R1Info()
                           {
                               DriverNumber = source["DriverNumber"].AsInt32,
                               PanelAddress = source["PanelAddress"].AsInt32,
                               SioNumber = source["SioNumber"].AsInt32,
                               Version = source["Version"].IsBsonNull ? null : source["Version"].AsString,
                               Key = source["Key"].IsBsonNull ? null : source["Key"].AsString,
                               CommonName = source["CommonName"].IsBsonNull ? null : source["CommonName"].AsString,
                               InFolderHref = source["InFolderHref"].IsBsonNull ? null : source["InFolderHref"].AsString,
                               InFolderKey = source["InFolderKey"].IsBsonNull ? null : source["InFolderKey"].AsString,
                               Href = source["Href"].IsBsonNull ? null : source["Href"].AsString,
                               Links = source["Links"].IsBsonNull ? new List<Link>() : ToLinks(source["Links"].AsBsonArray),
                               ObjectLinks = source["ObjectLinks"].IsBsonNull ? new ObjectLinkItem[0] : ToObjectLinkItems(source["ObjectLinks"].AsBsonArray)
                           };

                // A negative DriverNumber such as -5 is copied unchanged into the Pro32R2Info. No
                // sign or range rule applies to any of the three integers.
                case "Pro32R2Info":
                    return new Pro32R2Info()
                           {
                               DriverNumber = source["DriverNumber"].AsInt32,
                               PanelAddress = source["PanelAddress"].AsInt32,
                               SioNumber = source["SioNumber"].AsInt32,
                               Version = source["Version"].IsBsonNull ? null : source["Version"].AsString,
                               Key = source["Key"].IsBsonNull ? null : source["Key"].AsString,
                               CommonName = source["CommonName"].IsBsonNull ? null : source["CommonName"].AsString,
                               InFolderHref = source["InFolderHref"].IsBsonNull ? null : source["InFolderHref"].AsString,
                               InFolderKey = source["InFolderKey"].IsBsonNull ? null : source["InFolderKey"].AsString,
                               Href = source["Href"].IsBsonNull ? null : source["Href"].AsString,
                               Links = source["Links"].IsBsonNull ? new List<Link>() : ToLinks(source["Links"].AsBsonArray),
                               ObjectLinks = source["ObjectLinks"].IsBsonNull ? new ObjectLinkItem[0] : ToObjectLinkItems(source["ObjectLinks"].AsBsonArray)
                           };

                // The plain-string form "_t": "Pro32InInfo" reaches this branch directly, without
                // the array step. The result is a Pro32InInfo filled from the eleven common keys.
                case "Pro32InInfo":
                    return new Pro32InInfo()
                           {
                               DriverNumber = source["DriverNumber"].AsInt32,
                               PanelAddress = source["PanelAddress"].AsInt32,
                               SioNumber = source["SioNumber"].AsInt32,
                               Version = source["Version"].IsBsonNull ? null : source["Version"].AsString,
                               Key = source["Key"].IsBsonNull ? null : source["Key"].AsString,
                               CommonName = source["CommonName"].IsBsonNull ? null : source["CommonName"].AsString,
                               InFolderHref = source["InFolderHref"].IsBsonNull ? null : source["InFolderHref"].AsString,
                               InFolderKey = source["InFolderKey"].IsBsonNull ? null : source["InFolderKey"].AsString,
                               Href = source["Href"].IsBsonNull ? null : source["Href"].AsString,
                               Links = source["Links"].IsBsonNull ? new List<Link>() : ToLinks(source["Links"].AsBsonArray),
                               ObjectLinks = source["ObjectLinks"].IsBsonNull ? new ObjectLinkItem[0] : ToObjectLinkItems(source["ObjectLinks"].AsBsonArray)
                           };

                // The source document is only read here. Building a Pro32OutInfo leaves source
                // unchanged, so the same document can be mapped again with the same result.
                case "Pro32OutInfo":
                    return new Pro32OutInfo()
                           {
                               DriverNumber = source["DriverNumber"].AsInt32,
                               PanelAddress = source["PanelAddress"].AsInt32,
                               SioNumber = source["SioNumber"].AsInt32,
                               Version = source["Version"].IsBsonNull ? null : source["Version"].AsString,
                               Key = source["Key"].IsBsonNull ? null : source["Key"].AsString,
                               CommonName = source["CommonName"].IsBsonNull ? null : source["CommonName"].AsString,
                               InFolderHref = source["InFolderHref"].IsBsonNull ? null : source["InFolderHref"].AsString,
                               InFolderKey = source["InFolderKey"].IsBsonNull ? null : source["InFolderKey"].AsString,
                               Href = source["Href"].IsBsonNull ? null : source["Href"].AsString,
                               Links = source["Links"].IsBsonNull ? new List<Link>() : ToLinks(source["Links"].AsBsonArray),
                               ObjectLinks = source["ObjectLinks"].IsBsonNull ? new ObjectLinkItem[0] : ToObjectLinkItems(source["ObjectLinks"].AsBsonArray)
                           };

                // Rim2EInfo reads the same four extra keys as Mr51EInfo, with the same defaults.
                // An absent AddressingMode gives (AddressingModes)0, and absent HostName,
                // IpAddress and MacAddress give empty strings. Any of these four stored as
                // BsonNull throws.
                case "Rim2EInfo":
                    return new Rim2EInfo()
                           {
                               AddressingMode = (AddressingModes)source.GetValue("AddressingMode", BsonValue.Create(0)).AsInt32,
                               HostName = source.GetValue("HostName", BsonValue.Create(string.Empty)).AsString,
                               IpAddress = source.GetValue("IpAddress", BsonValue.Create(string.Empty)).AsString,
                               MacAddress = source.GetValue("MacAddress", BsonValue.Create(string.Empty)).AsString,

                               DriverNumber = source["DriverNumber"].AsInt32,
                               PanelAddress = source["PanelAddress"].AsInt32,
                               SioNumber = source["SioNumber"].AsInt32,
                               Version = source["Version"].IsBsonNull ? null : source["Version"].AsString,
                               Key = source["Key"].IsBsonNull ? null : source["Key"].AsString,
                               CommonName = source["CommonName"].IsBsonNull ? null : source["CommonName"].AsString,
                               InFolderHref = source["InFolderHref"].IsBsonNull ? null : source["InFolderHref"].AsString,
                               InFolderKey = source["InFolderKey"].IsBsonNull ? null : source["InFolderKey"].AsString,
                               Href = source["Href"].IsBsonNull ? null : source["Href"].AsString,
                               Links = source["Links"].IsBsonNull ? new List<Link>() : ToLinks(source["Links"].AsBsonArray),
                               ObjectLinks = source["ObjectLinks"].IsBsonNull ? new ObjectLinkItem[0] : ToObjectLinkItems(source["ObjectLinks"].AsBsonArray)
                           };

                // Any discriminator not listed above arrives here, including misspelled or
                // differently cased names. Besides "_t", no keys are read, so a document missing
                // every common key still returns normally on this path.
                default:
                    // The base object gets SioNumber -1 and an empty ObjectLinks array. Every
                    // other property keeps what the parameterless constructor sets. A mapped
                    // branch can also produce SioNumber -1 when the document stores it, as noted
                    // above.
                    return new DorveviaDownstreamInfo
                           {
                               SioNumber = -1,
                               ObjectLinks = new ObjectLinkItem[0],
                           };
            }
        }
    }
}
