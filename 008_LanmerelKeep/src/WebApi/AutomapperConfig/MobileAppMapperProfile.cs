/*
 * Maps mobile apps, their per-platform apps and platform app endpoints between domain objects and
 * API models. MobileApp reuses the App/AppInfo map and then gets one extra link. The other types
 * reuse the KeepObject/BaseInfo rules and build their Href from folder and ids.
 */
using System.Linq;
using AutoMapper;
using Lanmerel.Keep.DomainModel;
using Lanmerel.Keep.WebApi.Model;

namespace Lanmerel.Keep.WebApi.AutomapperConfig
{
    public class MobileAppMapperProfile:Profile
    {
        public MobileAppMapperProfile()
        {
            CreateMap<MobileApp, MobileAppInfo>().IncludeBase<DomainModel.App, AppInfo>()
            .AfterMap((s,d) => 
            {
                if (d.Links.All(x => x.Relation != "MobileApps"))
                {
                    d.Links.Add(new Link { Anchor = new Anchor { Href = "mobileplatformapps", Text = "Mobile Platform Apps" }, Relation = "MobilePlatformApps" });
                }
            });
            CreateMap<MobileAppInfo, MobileApp>().IncludeBase<AppInfo, DomainModel.App>();

            // The Href nests the platform app under its parent app, so folder 3, app 5 and id 8
            // give "/api/f/3/apps/5/mobileplatformapps/8".
            CreateMap<MobilePlatformApp, MobilePlatformAppInfo>().IncludeBase<KeepObject, BaseInfo>()
                .ForMember(d => d.Href,
                           o => o.MapFrom(s => $"/api/f/{s.InFolderId}/apps/{s.AppId}/mobileplatformapps/{s.Id}"));

            // AppId is ignored, so the domain object keeps the AppId it already had, or its
            // default when newly created.
            CreateMap<MobilePlatformAppInfo, MobilePlatformApp>().IncludeBase<BaseInfo, KeepObject>()
                .ForMember(x => x.AppId, o => o.Ignore());



            CreateMap<MobilePlatformAppEndpoint, MobilePlatformAppEndpointInfo>().IncludeBase<KeepObject, BaseInfo>()
               .ForMember(d => d.Href,
                           o => o.MapFrom(s => $"/api/f/{s.InFolderId}/mobileplatformappendpoint/{s.Id}"));

            CreateMap<MobilePlatformAppEndpointInfo, MobilePlatformAppEndpoint>().IncludeBase<BaseInfo, KeepObject>();

        }
    }
}
