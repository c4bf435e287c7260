/*
 * Converts a stored MongoDB document into a DorveviaControllerInfo or one of its
 * controller-specific subclasses, as an extension method on BsonDocument inside the partial
 * DataHelpers class. It first tries the driver's BsonSerializer and returns that result at once
 * when it succeeds. When deserialization throws, it reads the type name from the "_t"
 * discriminator and builds the matching subclass by hand. Each field is copied with fallbacks for
 * null or missing values, and nested arrays are handed to other DataHelpers converters such as
 * ToLinks, ToActivePorts and ToObjectLinkItems. A few fields shared by all types are then filled
 * in after the switch, on the manual path only.
 */
using MongoDB.Bson;
using MongoDB.Bson.Serialization;
using System;
using System.Collections.Generic;
using System.Linq;
using Lanmerel.Keep.WebApi.Model;

namespace Lanmerel.Keep.Dorvevia
{
    internal static partial class DataHelpers
    {
        /// <summary>
        /// Returns null when "_t" holds BSON null, the serializer's object when deserialization
        /// succeeds, and otherwise a hand-built object. The document must contain "_t",
        /// "CommonName", "MacAddress", "Version", "TimeZone", "LastUpdatedOn", "Key",
        /// "InFolderHref", "InFolderKey", "Href", "Links" and "ActivePorts", because these are read
        /// through the BsonDocument indexer, which throws when a name is absent. The remaining
        /// fields are read with GetValue and may be missing.
        /// </summary>
        public static DorveviaControllerInfo ToControllerInfo(this BsonDocument document)
        {
            // A null discriminator is treated as no controller and short-circuits before any
            // deserialization is attempted, so callers must handle a null result.
            if (document["_t"].IsBsonNull)
            {
                return null;
            }

            // Declared outside the try so the manual mapping below can reuse the same variable; it
            // stays null if Deserialize throws.
            DorveviaControllerInfo data = null;
            // Every exception type is caught, so any serializer failure, not only an unrecognised
            // discriminator, sends the document on to the manual mapping.
            try
            {
                // On this path the object is whatever the driver's class map produces, and the
                // post-switch defaults below for EnableLargeEncodedCardNumber, ObjectLinks and
                // IsDisabled are not applied.
                data = BsonSerializer.Deserialize<DorveviaControllerInfo>(document);
                return data;
            }
            catch (Exception)
            {
                // An exception could mean that one of the module/enhanced controllers is being requested...
            }

            // "_t" can hold either a single string or an array listing the type hierarchy, and the
            // last entry is taken as the concrete type. For example, ["DorveviaControllerInfo",
            // "Ep4502Info"] yields "Ep4502Info". An array form must be non-empty, since Last
            // throws on an empty sequence, and the entry read must be a string.
            string typeName = (document["_t"].IsBsonArray)
                ? document["_t"].AsBsonArray.Last().AsString
                : document["_t"].AsString;

            // Each case builds its own subclass with the same eleven common fields. Only
            // Ep4502Info, Ax_SscInfo and Lp4502Info read BACnet settings, and only Ep4502Info and
            // Lp4502Info also read the authentication module, packages and destination dispatch
            // settings.
            switch (typeName)
            {
                // String fields holding BSON null become string.Empty and a null Links becomes an
                // empty list, but a null ActivePorts stays null, so consumers must null-check
                // ActivePorts and not Links. LastUpdatedOn is converted by the
                // ToNullableUniversalTime helper.
                case "Ep1501Info":
                {
                    data = new Ep1501Info
                    {
                        CommonName = document["CommonName"].IsBsonNull ? string.Empty : document["CommonName"].AsString,
                        MacAddress = document["MacAddress"].IsBsonNull ? string.Empty : document["MacAddress"].AsString,
                        Version = document["Version"].IsBsonNull ? string.Empty : document["Version"].AsString,
                        TimeZone = document["TimeZone"].IsBsonNull ? string.Empty : document["TimeZone"].AsString,
                        LastUpdatedOn = document["LastUpdatedOn"].ToNullableUniversalTime(),
                        Key = document["Key"].IsBsonNull ? string.Empty : document["Key"].AsString,
                        InFolderHref = document["InFolderHref"].IsBsonNull ? string.Empty : document["InFolderHref"].AsString,
                        InFolderKey = document["InFolderKey"].IsBsonNull ? string.Empty : document["InFolderKey"].AsString,
                        Href = document["Href"].IsBsonNull ? string.Empty : document["Href"].AsString,
                        Links = document["Links"].IsBsonNull ? new List<Link>() : document["Links"].AsBsonArray.ToLinks(),
                        ActivePorts = document["ActivePorts"].IsBsonNull ? null : document["ActivePorts"].AsBsonArray.ToActivePorts(),
                    };
                    break;
                }
                // Maps exactly the same eleven fields as Ep1501Info with the same null rules; no
                // type-specific settings are read.
                case "Ep1502Info":
                {
                    data = new Ep1502Info
                    {
                        CommonName = document["CommonName"].IsBsonNull ? string.Empty : document["CommonName"].AsString,
                        MacAddress = document["MacAddress"].IsBsonNull ? string.Empty : document["MacAddress"].AsString,
                        Version = document["Version"].IsBsonNull ? string.Empty : document["Version"].AsString,
                        TimeZone = document["TimeZone"].IsBsonNull ? string.Empty : document["TimeZone"].AsString,
                        LastUpdatedOn = document["LastUpdatedOn"].ToNullableUniversalTime(),
                        Key = document["Key"].IsBsonNull ? string.Empty : document["Key"].AsString,
                        InFolderHref = document["InFolderHref"].IsBsonNull ? string.Empty : document["InFolderHref"].AsString,
                        InFolderKey = document["InFolderKey"].IsBsonNull ? string.Empty : document["InFolderKey"].AsString,
                        Href = document["Href"].IsBsonNull ? string.Empty : document["Href"].AsString,
                        Links = document["Links"].IsBsonNull ? new List<Link>() : document["Links"].AsBsonArray.ToLinks(),
                        ActivePorts = document["ActivePorts"].IsBsonNull ? null : document["ActivePorts"].AsBsonArray.ToActivePorts(),
                    };
                    break;
                }
                // Besides the common fields, reads BACnet settings through GetValue so that a
                // document lacking them still maps: EnableBacnet defaults to false, DeviceInstance
                // to 0 and BacnetPort to 47808 when the field is missing. The default covers only
                // a missing field; a field that is present must hold the expected BSON type,
                // because AsBoolean and AsInt32 throw on BSON null. FdAddress becomes "" whether
                // missing or null, and FdLifeTime becomes null in both cases, since
                // BsonValue.Create(null) yields BSON null.
                case "Ep4502Info":
                {
                    data = new Ep4502Info
                    {
                        CommonName = document["CommonName"].IsBsonNull ? string.Empty : document["CommonName"].AsString,
                        MacAddress = document["MacAddress"].IsBsonNull ? string.Empty : document["MacAddress"].AsString,
                        Version = document["Version"].IsBsonNull ? string.Empty : document["Version"].AsString,
                        TimeZone = document["TimeZone"].IsBsonNull ? string.Empty : document["TimeZone"].AsString,
                        LastUpdatedOn = document["LastUpdatedOn"].ToNullableUniversalTime(),
                        Key = document["Key"].IsBsonNull ? string.Empty : document["Key"].AsString,
                        InFolderHref = document["InFolderHref"].IsBsonNull ? string.Empty : document["InFolderHref"].AsString,
                        InFolderKey = document["InFolderKey"].IsBsonNull ? string.Empty : document["InFolderKey"].AsString,
                        Href = document["Href"].IsBsonNull ? string.Empty : document["Href"].AsString,
                        Links = document["Links"].IsBsonNull ? new List<Link>() : document["Links"].AsBsonArray.ToLinks(),
                        ActivePorts = document["ActivePorts"].IsBsonNull ? null : document["ActivePorts"].AsBsonArray.ToActivePorts(),
                        EnableBacnet = document.GetValue("EnableBacnet", BsonValue.Create(false)).AsBoolean,
                        DeviceInstance = document.GetValue("DeviceInstance", BsonValue.Create(0)).AsInt32,
                        BacnetPort = document.GetValue("BacnetPort", BsonValue.Create(47808)).AsInt32,
                        FdAddress = document.GetValue("FdAddress", BsonValue.Create("")).IsBsonNull ? "" : document.GetValue("FdAddress", BsonValue.Create("")).AsString,
                        FdLifeTime = !document.GetValue("FdLifeTime", BsonValue.Create(null)).IsBsonNull ? document.GetValue("FdLifeTime", BsonValue.Create(null)).AsNullableInt32 : null
                    };

                    // The stored module is read as an Int32 and cast to the enum, with BSON null
                    // mapped to None. data is typed as the base class, so the as-cast is needed to
                    // reach these subclass-only properties.
                    var auxAuxiliaryAuthenticationModule = document.GetValue("AuxAuxiliaryAuthenticationModule", AuxAuxiliaryAuthenticationModule.None);
                    (data as Ep4502Info).AuxAuxiliaryAuthenticationModule = (auxAuxiliaryAuthenticationModule.IsBsonNull) ? AuxAuxiliaryAuthenticationModule.None : (AuxAuxiliaryAuthenticationModule)auxAuxiliaryAuthenticationModule.AsInt32;

                    // BSON null gives an empty array directly, while a missing field passes a
                    // wrapped empty array through ToControllerPackageArray.
                    var installedPackages = document.GetValue("InstalledPackages", BsonValue.Create(new ControllerPackage[] { }));
                    (data as Ep4502Info).InstalledPackages = (installedPackages.IsBsonNull) ? new ControllerPackage[] { } : installedPackages.ToControllerPackageArray();

                    // A missing field passes a null reference into the
                    // ToControllerDestinationDispatchSettings extension, so that helper decides
                    // what an absent value becomes; its result is stored as-is.
                    var destinationDispatchSettings = document.GetValue("DestinationDispatchSettings", null).ToControllerDestinationDispatchSettings();
                    (data as Ep4502Info).DestinationDispatchSettings = destinationDispatchSettings;

                    break;
                }
                // Ep2500Info gets the same common-field mapping as Ep1501Info, with no extra
                // settings.
                case "Ep2500Info":
                {
                    data = new Ep2500Info
                    {
                        CommonName = document["CommonName"].IsBsonNull ? string.Empty : document["CommonName"].AsString,
                        MacAddress = document["MacAddress"].IsBsonNull ? string.Empty : document["MacAddress"].AsString,
                        Version = document["Version"].IsBsonNull ? string.Empty : document["Version"].AsString,
                        TimeZone = document["TimeZone"].IsBsonNull ? string.Empty : document["TimeZone"].AsString,
                        LastUpdatedOn = document["LastUpdatedOn"].ToNullableUniversalTime(),
                        Key = document["Key"].IsBsonNull ? string.Empty : document["Key"].AsString,
                        InFolderHref = document["InFolderHref"].IsBsonNull ? string.Empty : document["InFolderHref"].AsString,
                        InFolderKey = document["InFolderKey"].IsBsonNull ? string.Empty : document["InFolderKey"].AsString,
                        Href = document["Href"].IsBsonNull ? string.Empty : document["Href"].AsString,
                        Links = document["Links"].IsBsonNull ? new List<Link>() : document["Links"].AsBsonArray.ToLinks(),
                        ActivePorts = document["ActivePorts"].IsBsonNull ? null : document["ActivePorts"].AsBsonArray.ToActivePorts(),
                    };
                    break;
                }
                // Ax_SscInfo reads the same BACnet fields with the same defaults as Ep4502Info,
                // but none of its authentication, package or dispatch fields.
                case "Ax_SscInfo":
                {
                    data = new Ax_SscInfo
                    {
                        CommonName = document["CommonName"].IsBsonNull ? string.Empty : document["CommonName"].AsString,
                        MacAddress = document["MacAddress"].IsBsonNull ? string.Empty : document["MacAddress"].AsString,
                        Version = document["Version"].IsBsonNull ? string.Empty : document["Version"].AsString,
                        TimeZone = document["TimeZone"].IsBsonNull ? string.Empty : document["TimeZone"].AsString,
                        LastUpdatedOn = document["LastUpdatedOn"].ToNullableUniversalTime(),
                        Key = document["Key"].IsBsonNull ? string.Empty : document["Key"].AsString,
                        InFolderHref = document["InFolderHref"].IsBsonNull ? string.Empty : document["InFolderHref"].AsString,
                        InFolderKey = document["InFolderKey"].IsBsonNull ? string.Empty : document["InFolderKey"].AsString,
                        Href = document["Href"].IsBsonNull ? string.Empty : document["Href"].AsString,
                        Links = document["Links"].IsBsonNull ? new List<Link>() : document["Links"].AsBsonArray.ToLinks(),
                        ActivePorts = document["ActivePorts"].IsBsonNull ? null : document["ActivePorts"].AsBsonArray.ToActivePorts(),
                        EnableBacnet = document.GetValue("EnableBacnet", BsonValue.Create(false)).AsBoolean,
                        DeviceInstance = document.GetValue("DeviceInstance", BsonValue.Create(0)).AsInt32,
                        BacnetPort = document.GetValue("BacnetPort", BsonValue.Create(47808)).AsInt32,
                        FdAddress = document.GetValue("FdAddress", BsonValue.Create("")).IsBsonNull ? "" : document.GetValue("FdAddress", BsonValue.Create("")).AsString,
                        FdLifeTime = !document.GetValue("FdLifeTime", BsonValue.Create(null)).IsBsonNull ? document.GetValue("FdLifeTime", BsonValue.Create(null)).AsNullableInt32 : null
                    };
                    break;
                }
                // M5_ICInfo carries only the common fields, mapped with the same null rules as the
                // Ep1501Info case.
                case "M5_ICInfo":
                {
                    data = new M5_ICInfo
                    {
                        CommonName = document["CommonName"].IsBsonNull ? string.Empty : document["CommonName"].AsString,
                        MacAddress = document["MacAddress"].IsBsonNull ? string.Empty : document["MacAddress"].AsString,
                        Version = document["Version"].IsBsonNull ? string.Empty : document["Version"].AsString,
                        TimeZone = document["TimeZone"].IsBsonNull ? string.Empty : document["TimeZone"].AsString,
                        LastUpdatedOn = document["LastUpdatedOn"].ToNullableUniversalTime(),
                        Key = document["Key"].IsBsonNull ? string.Empty : document["Key"].AsString,
                        InFolderHref = document["InFolderHref"].IsBsonNull ? string.Empty : document["InFolderHref"].AsString,
                        InFolderKey = document["InFolderKey"].IsBsonNull ? string.Empty : document["InFolderKey"].AsString,
                        Href = document["Href"].IsBsonNull ? string.Empty : document["Href"].AsString,
                        Links = document["Links"].IsBsonNull ? new List<Link>() : document["Links"].AsBsonArray.ToLinks(),
                        ActivePorts = document["ActivePorts"].IsBsonNull ? null : document["ActivePorts"].AsBsonArray.ToActivePorts(),
                    };
                    break;
                }
                // Identical common-field mapping; MS_ICSInfo gets no BACnet or package data here.
                case "MS_ICSInfo":
                {
                    data = new MS_ICSInfo
                    {
                        CommonName = document["CommonName"].IsBsonNull ? string.Empty : document["CommonName"].AsString,
                        MacAddress = document["MacAddress"].IsBsonNull ? string.Empty : document["MacAddress"].AsString,
                        Version = document["Version"].IsBsonNull ? string.Empty : document["Version"].AsString,
                        TimeZone = document["TimeZone"].IsBsonNull ? string.Empty : document["TimeZone"].AsString,
                        LastUpdatedOn = document["LastUpdatedOn"].ToNullableUniversalTime(),
                        Key = document["Key"].IsBsonNull ? string.Empty : document["Key"].AsString,
                        InFolderHref = document["InFolderHref"].IsBsonNull ? string.Empty : document["InFolderHref"].AsString,
                        InFolderKey = document["InFolderKey"].IsBsonNull ? string.Empty : document["InFolderKey"].AsString,
                        Href = document["Href"].IsBsonNull ? string.Empty : document["Href"].AsString,
                        Links = document["Links"].IsBsonNull ? new List<Link>() : document["Links"].AsBsonArray.ToLinks(),
                        ActivePorts = document["ActivePorts"].IsBsonNull ? null : document["ActivePorts"].AsBsonArray.ToActivePorts(),
                    };
                    break;
                }
                // Lp1501Info reads only the eleven common fields, like Ep1501Info.
                case "Lp1501Info":
                {
                    data = new Lp1501Info
                    {
                        CommonName = document["CommonName"].IsBsonNull ? string.Empty : document["CommonName"].AsString,
                        MacAddress = document["MacAddress"].IsBsonNull ? string.Empty : document["MacAddress"].AsString,
                        Version = document["Version"].IsBsonNull ? string.Empty : document["Version"].AsString,
                        TimeZone = document["TimeZone"].IsBsonNull ? string.Empty : document["TimeZone"].AsString,
                        LastUpdatedOn = document["LastUpdatedOn"].ToNullableUniversalTime(),
                        Key = document["Key"].IsBsonNull ? string.Empty : document["Key"].AsString,
                        InFolderHref = document["InFolderHref"].IsBsonNull ? string.Empty : document["InFolderHref"].AsString,
                        InFolderKey = document["InFolderKey"].IsBsonNull ? string.Empty : document["InFolderKey"].AsString,
                        Href = document["Href"].IsBsonNull ? string.Empty : document["Href"].AsString,
                        Links = document["Links"].IsBsonNull ? new List<Link>() : document["Links"].AsBsonArray.ToLinks(),
                        ActivePorts = document["ActivePorts"].IsBsonNull ? null : document["ActivePorts"].AsBsonArray.ToActivePorts(),
                    };
                    break;
                }
                // Common fields only; a null ActivePorts is left null here, as in every case.
                case "Lp3202Info":
                {
                    data = new Lp3202Info
                    {
                        CommonName = document["CommonName"].IsBsonNull ? string.Empty : document["CommonName"].AsString,
                        MacAddress = document["MacAddress"].IsBsonNull ? string.Empty : document["MacAddress"].AsString,
                        Version = document["Version"].IsBsonNull ? string.Empty : document["Version"].AsString,
                        TimeZone = document["TimeZone"].IsBsonNull ? string.Empty : document["TimeZone"].AsString,
                        LastUpdatedOn = document["LastUpdatedOn"].ToNullableUniversalTime(),
                        Key = document["Key"].IsBsonNull ? string.Empty : document["Key"].AsString,
                        InFolderHref = document["InFolderHref"].IsBsonNull ? string.Empty : document["InFolderHref"].AsString,
                        InFolderKey = document["InFolderKey"].IsBsonNull ? string.Empty : document["InFolderKey"].AsString,
                        Href = document["Href"].IsBsonNull ? string.Empty : document["Href"].AsString,
                        Links = document["Links"].IsBsonNull ? new List<Link>() : document["Links"].AsBsonArray.ToLinks(),
                        ActivePorts = document["ActivePorts"].IsBsonNull ? null : document["ActivePorts"].AsBsonArray.ToActivePorts(),
                    };
                    break;
                }
                // Lp4502Info mirrors Ep4502Info field for field, including the BACnet defaults and
                // the three follow-up assignments below.
                case "Lp4502Info":
                {
                    data = new Lp4502Info
                    {
                        CommonName = document["CommonName"].IsBsonNull ? string.Empty : document["CommonName"].AsString,
                        MacAddress = document["MacAddress"].IsBsonNull ? string.Empty : document["MacAddress"].AsString,
                        Version = document["Version"].IsBsonNull ? string.Empty : document["Version"].AsString,
                        TimeZone = document["TimeZone"].IsBsonNull ? string.Empty : document["TimeZone"].AsString,
                        LastUpdatedOn = document["LastUpdatedOn"].ToNullableUniversalTime(),
                        Key = document["Key"].IsBsonNull ? string.Empty : document["Key"].AsString,
                        InFolderHref = document["InFolderHref"].IsBsonNull ? string.Empty : document["InFolderHref"].AsString,
                        InFolderKey = document["InFolderKey"].IsBsonNull ? string.Empty : document["InFolderKey"].AsString,
                        Href = document["Href"].IsBsonNull ? string.Empty : document["Href"].AsString,
                        Links = document["Links"].IsBsonNull ? new List<Link>() : document["Links"].AsBsonArray.ToLinks(),
                        ActivePorts = document["ActivePorts"].IsBsonNull ? null : document["ActivePorts"].AsBsonArray.ToActivePorts(),
                        EnableBacnet = document.GetValue("EnableBacnet", BsonValue.Create(false)).AsBoolean,
                        DeviceInstance = document.GetValue("DeviceInstance", BsonValue.Create(0)).AsInt32,
                        BacnetPort = document.GetValue("BacnetPort", BsonValue.Create(47808)).AsInt32,
                        FdAddress = document.GetValue("FdAddress", BsonValue.Create("")).IsBsonNull ? "" : document.GetValue("FdAddress", BsonValue.Create("")).AsString,
                        FdLifeTime = !document.GetValue("FdLifeTime", BsonValue.Create(null)).IsBsonNull ? document.GetValue("FdLifeTime", BsonValue.Create(null)).AsNullableInt32 : null
                    };

                    // Same int-to-enum cast as for Ep4502Info, with BSON null giving None. The
                    // as-cast targets Lp4502Info here, so copying this block into another case
                    // requires changing that cast; otherwise as returns null and the assignment
                    // throws.
                    var auxAuxiliaryAuthenticationModule = document.GetValue("AuxAuxiliaryAuthenticationModule", AuxAuxiliaryAuthenticationModule.None);
                    (data as Lp4502Info).AuxAuxiliaryAuthenticationModule = (auxAuxiliaryAuthenticationModule.IsBsonNull) ? AuxAuxiliaryAuthenticationModule.None : (AuxAuxiliaryAuthenticationModule)auxAuxiliaryAuthenticationModule.AsInt32;

                    // Same package rules as Ep4502Info: BSON null gives an empty array, and a
                    // missing field goes through ToControllerPackageArray as a wrapped empty
                    // array.
                    var installedPackages = document.GetValue("InstalledPackages", BsonValue.Create(new ControllerPackage[] {}));
                    (data as Lp4502Info).InstalledPackages = (installedPackages.IsBsonNull) ? new ControllerPackage[] {} : installedPackages.ToControllerPackageArray();

                    // As with Ep4502Info, a missing field hands null to the converter, whose
                    // result is stored unchanged.
                    var destinationDispatchSettings = document.GetValue("DestinationDispatchSettings", null).ToControllerDestinationDispatchSettings();
                    (data as Lp4502Info).DestinationDispatchSettings = destinationDispatchSettings;

                    break;
                }
                // Lp3200Info uses the plain common-field mapping with no extra settings.
                case "Lp3200Info":
                {
                    data = new Lp3200Info
                    {
                        CommonName = document["CommonName"].IsBsonNull ? string.Empty : document["CommonName"].AsString,
                        MacAddress = document["MacAddress"].IsBsonNull ? string.Empty : document["MacAddress"].AsString,
                        Version = document["Version"].IsBsonNull ? string.Empty : document["Version"].AsString,
                        TimeZone = document["TimeZone"].IsBsonNull ? string.Empty : document["TimeZone"].AsString,
                        LastUpdatedOn = document["LastUpdatedOn"].ToNullableUniversalTime(),
                        Key = document["Key"].IsBsonNull ? string.Empty : document["Key"].AsString,
                        InFolderHref = document["InFolderHref"].IsBsonNull ? string.Empty : document["InFolderHref"].AsString,
                        InFolderKey = document["InFolderKey"].IsBsonNull ? string.Empty : document["InFolderKey"].AsString,
                        Href = document["Href"].IsBsonNull ? string.Empty : document["Href"].AsString,
                        Links = document["Links"].IsBsonNull ? new List<Link>() : document["Links"].AsBsonArray.ToLinks(),
                        ActivePorts = document["ActivePorts"].IsBsonNull ? null : document["ActivePorts"].AsBsonArray.ToActivePorts(),
                    };
                    break;
                }
                // Pro32IcInfo is the last named type; it too receives only the common fields
                // before the shared post-switch values are added.
                case "Pro32IcInfo":
                {
                    data = new Pro32IcInfo
                    {
                        CommonName = document["CommonName"].IsBsonNull ? string.Empty : document["CommonName"].AsString,
                        MacAddress = document["MacAddress"].IsBsonNull ? string.Empty : document["MacAddress"].AsString,
                        Version = document["Version"].IsBsonNull ? string.Empty : document["Version"].AsString,
                        TimeZone = document["TimeZone"].IsBsonNull ? string.Empty : document["TimeZone"].AsString,
                        LastUpdatedOn = document["LastUpdatedOn"].ToNullableUniversalTime(),
                        Key = document["Key"].IsBsonNull ? string.Empty : document["Key"].AsString,
                        InFolderHref = document["InFolderHref"].IsBsonNull ? string.Empty : document["InFolderHref"].AsString,
                        InFolderKey = document["InFolderKey"].IsBsonNull ? string.Empty : document["InFolderKey"].AsString,
                        Href = document["Href"].IsBsonNull ? string.Empty : document["Href"].AsString,
                        Links = document["Links"].IsBsonNull ? new List<Link>() : document["Links"].AsBsonArray.ToLinks(),
                        ActivePorts = document["ActivePorts"].IsBsonNull ? null : document["ActivePorts"].AsBsonArray.ToActivePorts(),
                    };
                    break;
                }
                // Any type name not listed above still yields a base DorveviaControllerInfo with
                // the common fields. Unknown types are therefore not rejected, but they lose any
                // subclass-specific data.
                default:
                {
                    data = new DorveviaControllerInfo
                    {
                        CommonName = document["CommonName"].IsBsonNull ? string.Empty : document["CommonName"].AsString,
                        MacAddress = document["MacAddress"].IsBsonNull ? string.Empty : document["MacAddress"].AsString,
                        Version = document["Version"].IsBsonNull ? string.Empty : document["Version"].AsString,
                        TimeZone = document["TimeZone"].IsBsonNull ? string.Empty : document["TimeZone"].AsString,
                        LastUpdatedOn = document["LastUpdatedOn"].ToNullableUniversalTime(),
                        Key = document["Key"].IsBsonNull ? string.Empty : document["Key"].AsString,
                        InFolderHref = document["InFolderHref"].IsBsonNull ? string.Empty : document["InFolderHref"].AsString,
                        InFolderKey = document["InFolderKey"].IsBsonNull ? string.Empty : document["InFolderKey"].AsString,
                        Href = document["Href"].IsBsonNull ? string.Empty : document["Href"].AsString,
                        Links = document["Links"].IsBsonNull ? new List<Link>() : document["Links"].AsBsonArray.ToLinks(),
                        ActivePorts = document["ActivePorts"].IsBsonNull ? null : document["ActivePorts"].AsBsonArray.ToActivePorts(),
                    };
                    break;
                }
            }

            // These three fields are set on every manually built object, whichever case ran, and
            // are reached only when the serializer failed. A missing field takes the false
            // default, and BSON null is also mapped to false.
            var enableLargeEncodedCardNumber = document.GetValue("EnableLargeEncodedCardNumber", BsonValue.Create(false));
            data.EnableLargeEncodedCardNumber = (enableLargeEncodedCardNumber.IsBsonNull) ? false : enableLargeEncodedCardNumber.AsBoolean;

            // Defaults to BSON null so that missing and null share one branch. Both feed an empty
            // BsonArray to ToObjectLinkItems, so ObjectLinks gets whatever that helper returns for
            // no items rather than being left unset. A present, non-null value must be an array.
            var objectLinks = document.GetValue("ObjectLinks", BsonNull.Value);
            data.ObjectLinks = objectLinks.IsBsonNull ? new BsonArray().ToObjectLinkItems() : objectLinks.AsBsonArray.ToObjectLinkItems();
            // The bool default converts implicitly to a BsonValue; missing and null both give
            // false.
            var isDisabled = document.GetValue("IsDisabled", false);
            data.IsDisabled = isDisabled.IsBsonNull ? false : isDisabled.AsBoolean;

            // data is non-null here because every switch branch, including default, assigns a new
            // object.
            return data;
        }
    }
}
