/*
 * Maps Engage sites, devices and their schedule, holiday and status records between domain objects
 * and API shapes in both directions. The gateway and reader maps build on the EngageDevice map
 * through IncludeBase, which itself builds on the KeepObject/BaseInfo base, so they share its
 * configuration while adding their own folder-scoped Href. Each outbound map appends a fixed set
 * of Link entries in an AfterMap. That append is guarded by a check on a single relation, so a
 * destination already carrying that relation is not extended again. The inbound maps add nothing
 * beyond their base, except that reader LinkId is not copied back, and the item records map member
 * to member by name.
 */
using System.Linq;
using AutoMapper;
using Lanmerel.Keep.WebApi.Model;
using DM = Lanmerel.Keep.DomainModel;

namespace Lanmerel.Keep.WebApi.AutomapperConfig
{
    public class AllegionMapperProfile : Profile
    {
        public AllegionMapperProfile()
        {
            #region EngageSite



            // The site Href follows /api/f/{folder}/engagesites/{id}, so InFolderId 2 and Id 9
            // produce /api/f/2/engagesites/9.
            CreateMap<DM.EngageSite, EngageSiteInfo>()
                .IncludeBase<DM.KeepObject, BaseInfo>()
                .ForMember(d => d.Href, o => o.MapFrom(s => string.Format("/api/f/{0}/engagesites/{1}", s.InFolderId, s.Id)))
                .AfterMap((s, d) =>
                {
                    // The Import link is added only when no existing link has Relation Import,
                    // which keeps repeated mapping onto one destination from duplicating it.
                    if (d.Links.All(x => x.Relation != "Import"))
                    {
                        d.Links.AddRange(new[]
                        {
                            new Link
                            {
                                Anchor = new Anchor()
                                {
                                    Href = "import",
                                    Text = "Import"
                                },
                                Relation = "Import"
                            },
                        });
                    }
                });
            CreateMap<EngageSiteInfo, DM.EngageSite>().IncludeBase<BaseInfo, DM.KeepObject>();

            // There is no Href member rule here, so a plain device's Href comes only from what the
            // base map gives it, unlike the gateway and reader maps below.
            CreateMap<DM.EngageDevice, EngageDeviceInfo>()
                .IncludeBase<DM.KeepObject, BaseInfo>()
                .AfterMap((s, d) =>
                {
                    // The guard tests LastUpdatedOn alone: if that relation is present, Version is
                    // skipped too, even when Version is absent.
                    if (d.Links.All(x => x.Relation != "LastUpdatedOn"))
                    {
                        d.Links.AddRange(new[]
                        {
                            new Link
                            {
                                Anchor = new Anchor()
                                {
                                    Href = "lastupdatedon",
                                    Text = "Last Updated On"
                                },
                                Relation = "LastUpdatedOn"
                            },
                            new Link
                            {
                                Anchor = new Anchor()
                                {
                                    Href = "version",
                                    Text = "Version"
                                },
                                Relation = "Version"
                            },
                        });
                    }
                });
            CreateMap<EngageDeviceInfo, DM.EngageDevice>().IncludeBase<BaseInfo, DM.KeepObject>();

            // The gateway map includes the EngageDevice map rather than KeepObject directly, so
            // device-level configuration is shared. Its own Href rule gives
            // /api/f/{folder}/engageipgateways/{id}, for example /api/f/2/engageipgateways/5.
            CreateMap<DM.EngageIpGateway, EngageIpGatewayInfo>()
                .IncludeBase<DM.EngageDevice, EngageDeviceInfo>()
                .ForMember(d => d.Href, o => o.MapFrom(s => string.Format("/api/f/{0}/engageipgateways/{1}", s.InFolderId, s.Id)))
                .AfterMap((s, d) =>
                {
                    // Status and LastPing are added as a pair keyed on Status alone, so a
                    // destination that already has Status gets neither.
                    if (d.Links.All(x => x.Relation != "Status"))
                    {
                        d.Links.AddRange(new[]
                        {
                            new Link
                            {
                                Anchor = new Anchor()
                                {
                                    Href = "status",
                                    Text = "Status"
                                },
                                Relation = "Status"
                            },
                            new Link
                            {
                                Anchor = new Anchor()
                                {
                                    Href = "lastping",
                                    Text = "Engage IP Gateway Last Ping"
                                },
                                Relation = "LastPing"
                            }
                        });
                    }
                });
            CreateMap<EngageIpGatewayInfo, DM.EngageIpGateway>().IncludeBase<EngageDeviceInfo, DM.EngageDevice>();

            CreateMap<DM.EngageReader, EngageReaderInfo>()
                .IncludeBase<DM.EngageDevice, EngageDeviceInfo>()
                .ForMember(d => d.Href, o => o.MapFrom(s => string.Format("/api/f/{0}/engagereaders/{1}", s.InFolderId, s.Id)))
                .AfterMap((s, d) =>
                {
                    // All five reader links hinge on Schedules. If a link with that relation
                    // exists, none of Schedules, AutoUnlockSchedules, EngageReaderHolidays, Status
                    // or LinkId is added.
                    if (d.Links.All(x => x.Relation != "Schedules"))
                    {
                        d.Links.AddRange(new[]
                        {
                            new Link
                            {
                                Anchor = new Anchor()
                                {
                                    Href = "schedules",
                                    Text = "Schedules"
                                },
                                Relation = "Schedules"
                            },
                            new Link
                            {
                                Anchor = new Anchor()
                                {
                                    Href = "autounlockschedules",
                                    Text = "Auto Unlock Schedules"
                                },
                                Relation = "AutoUnlockSchedules"
                            },
                            new Link
                            {
                                Anchor = new Anchor()
                                {
                                    Href = "readerholidays",
                                    Text = "Engage Reader Holidays"
                                },
                                Relation = "EngageReaderHolidays"
                            },
                            new Link
                            {
                                Anchor = new Anchor()
                                {
                                    Href = "status",
                                    Text = "Status"
                                },
                                Relation = "Status"
                            },
                            new Link
                            {
                                Anchor = new Anchor()
                                {
                                    Href = "linkid",
                                    Text = "LInk ID"
                                },
                                Relation = "LinkId"
                            }
                        });
                    }
                });

            // LinkId is ignored on the way in, so an incoming reader never sets it. When mapping
            // onto an existing domain reader the current value stays, and a newly created one
            // keeps its default.
            CreateMap<EngageReaderInfo, DM.EngageReader>().IncludeBase<EngageDeviceInfo, DM.EngageDevice>()
                .ForMember(d => d.LinkId, o => o.Ignore());


            // These record maps have no member rules, so both directions rely on matching property
            // names, and they get no Href or links.
            CreateMap<DM.EngageScheduleDuration, EngageScheduleDurationItem>();
            CreateMap<EngageScheduleDurationItem, DM.EngageScheduleDuration>();

            CreateMap<DM.EngageReaderHoliday, EngageReaderHolidayItem>();
            CreateMap<EngageReaderHolidayItem, DM.EngageReaderHoliday>();

            CreateMap<DM.AutoUnlockSchedule, AutoUnlockScheduleItem>();
            CreateMap<AutoUnlockScheduleItem, DM.AutoUnlockSchedule>();

            CreateMap<DM.EngageReaderStatus, EngageReaderStatusItem>();
            CreateMap<EngageReaderStatusItem, DM.EngageReaderStatus>();

            CreateMap<DM.EngageIpGatewayStatus, EngageIpGatewayStatusItem>();
            CreateMap<EngageIpGatewayStatusItem, DM.EngageIpGatewayStatus>();

            

            #endregion
        }
    }
}
