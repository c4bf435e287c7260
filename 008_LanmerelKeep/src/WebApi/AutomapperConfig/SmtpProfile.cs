/*
 * Registers two-way AutoMapper maps between domain and WebApi SMTP settings that match members by
 * name only.
 */
using AutoMapper;
using Lanmerel.Keep.DomainModel;
using Lanmerel.Keep.WebApi.Model;

namespace Lanmerel.Keep.WebApi.AutomapperConfig
{
    public class SmtpProfile : Profile
    {
        public SmtpProfile()
        {
            CreateMap<DomainModel.SmtpSettings, WebApi.Model.SmtpSettings>();
            CreateMap<WebApi.Model.SmtpSettings, DomainModel.SmtpSettings>();
        }
    }
}
