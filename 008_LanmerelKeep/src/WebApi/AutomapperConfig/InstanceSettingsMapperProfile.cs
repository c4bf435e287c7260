/*
 * Maps instance settings between the domain model and the API model in both directions, reusing
 * the shared base-object maps for the members both types inherit.
 */
using AutoMapper;

using Lanmerel.Keep.WebApi.Model;
using DM = Lanmerel.Keep.DomainModel;

namespace Lanmerel.Keep.WebApi.AutomapperConfig
{
    public class InstanceSettingsMapperProfile : Profile
    {

        public InstanceSettingsMapperProfile()
        {
            this.CreateMap<DM.InstanceSettings, InstanceSettingsInfo>()
                .IncludeBase<DM.KeepObject, BaseInfo>();

            this.CreateMap<InstanceSettingsInfo, DM.InstanceSettings>()
                .IncludeBase<BaseInfo, DM.KeepObject>()
                ;
        }

    }
}
