/*
 * Maps message templates between domain and API model in both directions, reusing the
 * KeepObject/BaseInfo rules. Outgoing models get an Href of the form
 * "/api/f/{folder}/messagetemplates/{id}".
 */
using AutoMapper;
using Lanmerel.Keep.DomainModel;
using Lanmerel.Keep.WebApi.Model;

namespace Lanmerel.Keep.WebApi.AutomapperConfig
{
    public class NotificationsMapperProfile:Profile
    {
        public NotificationsMapperProfile()
        {
            CreateMap<MessageTemplate, MessageTemplateInfo>().IncludeBase<KeepObject, BaseInfo>()
                .ForMember(x => x.Href,
                           o => o.MapFrom(s => $"/api/f/{s.InFolderId}/messagetemplates/{s.Id}"));
            CreateMap<MessageTemplateInfo, MessageTemplate>().IncludeBase<BaseInfo, KeepObject>();
        }

    }
}
