/*
 * Maps App objects in both directions between the API shape and the domain on top of the
 * KeepObject/BaseInfo base. The outbound map adds a folder-scoped Href, such as /api/f/3/apps/8
 * for InFolderId 3 and Id 8, and an Event Types link.
 */
using System.Linq;
using AutoMapper;
using Lanmerel.Keep.WebApi.Model;
using DM = Lanmerel.Keep.DomainModel;

namespace Lanmerel.Keep.WebApi.AutomapperConfig
{
    public class AppsMapperProfile : Profile
    {
        public AppsMapperProfile()
        {
            CreateMap<AppInfo, DM.App>().IncludeBase<BaseInfo, DM.KeepObject>();
            CreateMap<DM.App, AppInfo>().IncludeBase<DM.KeepObject, BaseInfo>()
                .ForMember(x => x.Href, o => o.MapFrom(s => string.Format("/api/f/{0}/apps/{1}", s.InFolderId, s.Id)))
                .AfterMap((s, d) =>
                {
                    // The link is added only if no existing link has Relation EventTypes, so
                    // mapping onto one destination twice leaves a single entry.
                    if (d.Links.All(x => x.Relation != "EventTypes"))
                    {
                        d.Links.Add(new Link()
                        {
                            Anchor = new Anchor()
                            {
                                Href = "eventtypes",
                                Text = "Event Types"
                            },
                            Relation = "EventTypes",
                        });
                    }
                });
        }
    }
}
