/*
 * Builds the application's single AutoMapper IMapper, which converts between the domain objects
 * and the Web API model DTOs. It registers a string-to-ObjectId converter, two-way maps for shared
 * nested types, enum maps that go by number, and the per-controller profiles. The configuration is
 * built and validated once. If validation reports unmapped members whose names are on the
 * modelOnly list, those members are recorded for their type pairs, and a second build ignores
 * them. Any failure is logged as fatal and rethrown, so the caller gets no mapper.
 */
using AutoMapper;
using MongoDB.Bson;
using Serilog;
using System;
using System.Linq;

namespace Lanmerel.Keep.WebApi.AutomapperConfig
{
    /// <summary>
    /// Enum.ToObject takes the source's underlying number as it stands. A model value of 7
    /// therefore becomes domain value 7 even where the domain enum has no name for 7.
    /// </summary>
    public class EnumByNumber<TSource, TDestination> : ITypeConverter<TSource, TDestination>
    {
        public TDestination Convert(TSource source, TDestination destination, ResolutionContext context) =>
            (TDestination)Enum.ToObject(typeof(TDestination), source);
    }

    public static class ConfigAutoMapper
    {
        public static IMapper Configure()
        {
            try
            {
                // Only members named here can ever be ignored. Any other unmapped destination
                // member still fails validation.
                var modelOnly = new[] { "AllowDuplicatePins", "AlternativeReader", "BackgroundColor", "BatchTimeout", "CleanExpiredCards", "ConcurrencyVersion", "Email", "EnforceBoschDuressCodes", "FailedCount", "HardwareRefresh", "HostResponseTimeout", "Href", "IsDisabled", "IsGlobal", "IsMasked", "LastFailedOn", "LastPing", "LockFunction", "MaskDoorForcedOpen", "MaskDoorHeldOpen", "Port", "SecondaryAddress", "SecurePin", "ShouldConvert200BitTo128", "ShouldPublishUpdateEvents", "SpcAccessLevelEntries", "Status", "TextAlignment", "TextHeight", "TextOpacity", "TextOverline", "TextStrikethrough", "TextUnderline", "TextUpperCase", "TextVerticalAlignment", "TextWidth", "TextWrapping", "TimeZone" };
                // Keys have the form "SourceType>DestinationType.Member". The set is empty during
                // the first build, so that build ignores nothing. The build lambda captures this
                // same set, so entries added after the first validation take effect in the second
                // build.
                var ignored = new System.Collections.Generic.HashSet<string>();
                // The configuration is built by a lambda so it can be built twice: once before any
                // member is ignored and once after.
                Func<MapperConfiguration> build = () => new MapperConfiguration(cfg =>
                {
                    cfg.CreateMap<String, ObjectId>().ConvertUsing(s => ObjectId.Parse(s));

                    // Types held alike in the domain and in the model, inside the objects the profiles map.
                    cfg.CreateMap<DomainModel.PasswordPolicy, Model.PasswordPolicy>().ReverseMap();
                    cfg.CreateMap<DomainModel.ControllerPackage, Model.ControllerPackage>().ReverseMap();
                    cfg.CreateMap<DomainModel.Node, Model.Node>().ReverseMap();
                    cfg.CreateMap<DomainModel.InputScannerReportingPriority, Model.InputScannerReportingPriority>().ReverseMap();

                    // The model's enums are the domain's with the same numbers, plus other names for
                    // them and values of the client's version: they map by number, as the wire carries
                    // them, not by name (an alias or a client-only value has no domain name).
                    foreach (var modelEnum in typeof(Model.BaseInfo).Assembly.GetTypes().Where(t => t.IsEnum))
                    {
                        // Each model enum is paired with the domain enum of the same simple name.
                        // A model enum with no such domain type is skipped.
                        var domainEnum = typeof(DomainModel.KeepObject).Assembly.GetType("Lanmerel.Keep.DomainModel." + modelEnum.Name);
                        if (domainEnum == null || !domainEnum.IsEnum) continue;
                        // PeripheralMapperProfile maps these itself: AuxAuxiliaryAuthenticationModule both
                        // ways, AssuranceProfile from the domain.
                        if (modelEnum.Name != "AuxAuxiliaryAuthenticationModule")
                            cfg.CreateMap(modelEnum, domainEnum).ConvertUsing(typeof(EnumByNumber<,>).MakeGenericType(modelEnum, domainEnum));
                        // AssuranceProfile gets only the model-to-domain converter from this loop;
                        // the domain-to-model direction is left to its profile.
                        if (modelEnum.Name != "AuxAuxiliaryAuthenticationModule" && modelEnum.Name != "AssuranceProfile")
                            cfg.CreateMap(domainEnum, modelEnum).ConvertUsing(typeof(EnumByNumber<,>).MakeGenericType(domainEnum, modelEnum));
                    }

                    // The model's DTOs carry members of another version that no domain object holds;
                    // where the validator finds no source for them (first build) they stay unset.
                    cfg.ForAllMaps((map, expression) =>
                    {
                        // Builds the key in the same format the catch block writes, so an ignore
                        // applies only to the exact source/destination pair that reported the
                        // member as unmapped.
                        foreach (var name in modelOnly)
                            if (ignored.Contains($"{map.SourceType}>{map.DestinationType}.{name}"))
                                expression.ForMember(name, o => o.Ignore());
                    });

                    //Create Profiles for each controller
                    cfg.AddProfile<KeepObjectMapperProfile>();
                    cfg.AddProfile<FolderMapperProfile>();
                    cfg.AddProfile<EventMapperProfile>();
                    cfg.AddProfile<InstanceSettingsMapperProfile>();
                    cfg.AddProfile<UserMapperProfile>();
                    cfg.AddProfile<PersonMapperProfile>();
                    cfg.AddProfile<ControllerMapperProfile>();
                    cfg.AddProfile<PeripheralMapperProfile>();
                    cfg.AddProfile<AccessStructuresMapperProfile>();
                    cfg.AddProfile<AppsMapperProfile>();
                    cfg.AddProfile<VisitMapperProfile>();
                    cfg.AddProfile<ImageMapperProfile>();
                    cfg.AddProfile<NotificationsMapperProfile>();
                    cfg.AddProfile<AlarmActionMapperProfile>();
                    cfg.AddProfile<HgProgrammingMapperProfile>();
                    cfg.AddProfile<BoschMapperProfile>();
                    cfg.AddProfile<IntegrationsMapperProfile>();
                    cfg.AddProfile<MobileAppMapperProfile>();
                    cfg.AddProfile<LdapMapperProfile>();
                    cfg.AddProfile<AllegionMapperProfile>();
                    cfg.AddProfile<SmtpProfile>();
                    cfg.AddProfile<OrigoConfigurationMapperProfile>();
                });
                var config = build();
                // This catch runs only when the exception carries an error list. Otherwise the
                // exception goes straight to the outer catch.
                try { config.AssertConfigurationIsValid(); }
                catch (AutoMapperConfigurationException first) when (first.Errors != null)
                {
                    // Only unmapped names that appear in modelOnly are recorded. Any other
                    // unmapped member causes no change, so the second validation throws again.
                    foreach (var error in first.Errors)
                        foreach (var name in error.UnmappedPropertyNames.Where(n => Array.IndexOf(modelOnly, n) >= 0))
                            ignored.Add($"{error.TypeMap.SourceType}>{error.TypeMap.DestinationType}.{name}");
                    // Rebuilds the configuration from scratch, now with the recorded members
                    // ignored.
                    config = build();
                }
                // Runs on both paths: after a successful first check it validates the same
                // configuration again, and after a rebuild it validates the new one.
                config.AssertConfigurationIsValid();
                return config.CreateMapper();
            }
            catch(Exception ex)
            {
                // The exception is logged and then rethrown unchanged, so startup fails instead of
                // continuing without a mapper.
                Log.Fatal(ex,"Unable to configure Automapper");
                throw;
            }
        }
    }
}
