/*
 * Maps cameras, service containers, their modules and the SAML settings between API model types
 * and domain types in both directions. The camera, container and module maps include the shared
 * base-object maps, so inherited members are configured once. Outbound maps for these three also
 * build a folder-scoped Href, and module versions travel as strings in the model.
 */
using System;

using AutoMapper;

using Lanmerel.Keep.WebApi.Model;
using DM = Lanmerel.Keep.DomainModel;

namespace Lanmerel.Keep.WebApi.AutomapperConfig
{
    public class IntegrationsMapperProfile : Profile
    {
        public IntegrationsMapperProfile()
        {

            this.CreateMap<CameraInfo, DM.Camera>()
                .IncludeBase<BaseInfo, DM.KeepObject>()
                ;

            // Href is built from the owning folder id and the object id, so InFolderId 7 and Id 12
            // give "/api/f/7/cameras/12". The service container map follows the same pattern.
            this.CreateMap<DM.Camera, CameraInfo>()
                .IncludeBase<DM.KeepObject, BaseInfo>()
                .ForMember(d => d.Href, o => o.MapFrom(s => $"/api/f/{s.InFolderId}/cameras/{s.Id}"));



            this.CreateMap<ServiceContainerInfo, DM.ServiceContainer>()
                .IncludeBase<BaseInfo, DM.KeepObject>()
                ;

            this.CreateMap<DM.ServiceContainer, ServiceContainerInfo>()
                .IncludeBase<DM.KeepObject, BaseInfo>()
                .ForMember(d => d.Href, o => o.MapFrom(s => $"/api/f/{s.InFolderId}/servicecontainers/{s.Id}"));




            // Version.Parse throws when VersionString is null or not a valid version string, so
            // such input makes the whole mapping fail instead of leaving Version null.
            this.CreateMap<ServiceContainerModuleInfo, DM.ServiceContainerModule>()
                .IncludeBase<BaseInfo, DM.KeepObject>()
                .ForMember(d => d.Version, o => o.MapFrom(s => Version.Parse(s.VersionString)))
                ;

            // Outbound, the model's Version member is left unset and the version is carried only
            // as text, so Version 2.1.0 becomes VersionString "2.1.0".
            this.CreateMap<DM.ServiceContainerModule, ServiceContainerModuleInfo>()
                .IncludeBase<DM.KeepObject, BaseInfo>()
                .ForMember(d => d.VersionString, o => o.MapFrom(s => s.Version.ToString()))
                .ForMember(d => d.Version, o => o.Ignore())
                .ForMember(d => d.Href, o => o.MapFrom(s => $"/api/f/{s.InFolderId}/servicecontainermodules/{s.Id}"));

            ;

            // The SAML settings that SamlAdminController hands on, alike in the domain and the model.
            this.CreateMap<DM.Certificate, Certificate>().ReverseMap();
            this.CreateMap<DM.SamlSpConfiguration, SamlSpConfiguration>().ReverseMap();
            this.CreateMap<DM.SamlIdPConfiguration, SamlIdPConfiguration>().ReverseMap();
        }

    }
}
