/*
 * Maps controller programming objects to API models and back. Event triggers convert
 * member-for-member in both directions, while triggers and procedures reuse the KeepObject base
 * maps and get an Href nested under their folder and linked controller.
 */
using AutoMapper;
using Lanmerel.Keep.DomainModel;
using Lanmerel.Keep.WebApi.Model;

namespace Lanmerel.Keep.WebApi.AutomapperConfig
{
    public class HgProgrammingMapperProfile : Profile
    {
        public HgProgrammingMapperProfile()
        {
            CreateMap<HgEventTrigger, HgEventTriggerItem>();
            CreateMap<HgEventTriggerItem, HgEventTrigger>();

            CreateMap<HgTrigger, HgTriggerInfo>()
                .IncludeBase<KeepObject, BaseInfo>()
                .ForMember(x => x.Href, o =>
                {
                    // The controller id comes from the object's link whose relation is
                    // "Controller". For example, InFolderId 3, controller 12 and Id 40 give
                    // "/api/f/3/Controllers/12/triggers/40".
                    o.MapFrom(s => $"/api/f/{s.InFolderId}/Controllers/{s.ObjectLinks.GetLinkedObectIdByRelation("Controller")}/triggers/{s.Id}");
                });

            CreateMap<HgProcedure, HgProcedureInfo>()
                .IncludeBase<KeepObject, BaseInfo>()
                .ForMember(x => x.Href, o =>
                {
                    o.MapFrom(s => $"/api/f/{s.InFolderId}/Controllers/{s.ObjectLinks.GetLinkedObectIdByRelation("Controller")}/procedures/{s.Id}");
                });

            CreateMap<HgTriggerInfo, HgTrigger>()
                .IncludeBase<BaseInfo, KeepObject>();
            CreateMap<HgProcedureInfo, HgProcedure>()
                .IncludeBase<BaseInfo, KeepObject>();
        }
    }
}
