/*
 * Maps the Origo customer configuration both ways between the domain type and the Origo DTO of the
 * same name, which the two aliases tell apart.
 */
using AutoMapper;

using OrigoConfiguration = Lanmerel.Keep.DomainModel.OrigoCustomerConfiguration;
using OrigoConfigurationDto = Lanmerel.Keep.Origo.OrigoCustomerConfiguration;

namespace Lanmerel.Keep.WebApi.AutomapperConfig
{
    public class OrigoConfigurationMapperProfile : Profile
    {
        public OrigoConfigurationMapperProfile()
        {
            // ClientSecret is ignored, so this map does not copy it from the domain object into
            // the DTO.
            CreateMap<OrigoConfiguration, OrigoConfigurationDto>()
                .ForMember(x => x.ClientSecret, o => o.Ignore());
            CreateMap<OrigoConfigurationDto, OrigoConfiguration>();
        }

    }
}
