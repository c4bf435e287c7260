/*
 * Registers AutoMapper maps in both directions between alarm-action domain objects and their API
 * Info shapes, following the domain hierarchy. Each subtype map reuses its parent's configuration
 * through IncludeBase: AlarmAction sits on the KeepObject/BaseInfo base, and the SQS and SNS
 * actions sit on AwsAlarmAction. Only the outbound direction adds anything beyond the base: a
 * folder-scoped Href and, for notification actions, extra link entries appended after member
 * mapping. The inbound maps carry only the inherited base configuration.
 */
using System.Linq;
using AutoMapper;
using Lanmerel.Keep.WebApi.Model;
using DM = Lanmerel.Keep.DomainModel;

namespace Lanmerel.Keep.WebApi.AutomapperConfig
{
    public class AlarmActionMapperProfile : Profile
    {
        public AlarmActionMapperProfile()
        {
            // Href is built from the folder and the object's own id, so InFolderId 4 and Id 12
            // give /api/f/4/alarmactions/12. The subtype maps below declare no Href of their own
            // and get it through IncludeBase.
            CreateMap<DM.AlarmAction, AlarmActionInfo>().IncludeBase<DM.KeepObject, BaseInfo>()
                .ForMember(x => x.Href, opt => opt.MapFrom(s => string.Format("/api/f/{0}/alarmactions/{1}", s.InFolderId, s.Id)));
            CreateMap<AlarmActionInfo, DM.AlarmAction>().IncludeBase<BaseInfo, DM.KeepObject>();

            CreateMap<DM.WebHook, WebHookInfo>().IncludeBase<DM.AlarmAction, AlarmActionInfo>();
            CreateMap<WebHookInfo, DM.WebHook>().IncludeBase<AlarmActionInfo, DM.AlarmAction>();

            CreateMap<DM.ExecuteProcedureAction, ExecuteProcedureActionInfo>().IncludeBase<DM.AlarmAction, AlarmActionInfo>();
            CreateMap<ExecuteProcedureActionInfo, DM.ExecuteProcedureAction>().IncludeBase<AlarmActionInfo, DM.AlarmAction>();


            CreateMap<DM.NotificationAction, NotificationActionInfo>().IncludeBase<DM.AlarmAction, AlarmActionInfo>()
                .AfterMap((s, d) =>
                {
                    // The negated All is true when some link already has Relation Person. The
                    // check looks only at Person, so if Person exists the MessageTemplate link is
                    // not added either. Mapping twice onto the same destination does not duplicate
                    // the pair.
                    if (!d.Links.All(x => x.Relation != "Person"))
                        return;

                    d.Links.AddRange(new[]
                    {
                        new Link
                        {
                            Anchor = new Anchor()
                            {
                                Href = "person",
                                Text = "Person"
                            },
                            Relation = "Person"
                        },
                        new Link
                        {
                            Anchor = new Anchor()
                            {
                                Href = "messagetemplate",
                                Text = "Message Template"
                            },
                            Relation = "MessageTemplate"
                        },
                    });
                });
            // The inbound direction has no AfterMap, so the links added above have no counterpart
            // when mapping back to the domain.
            CreateMap<NotificationActionInfo, DM.NotificationAction>().IncludeBase<AlarmActionInfo, DM.AlarmAction>();

            CreateMap<DM.AwsAlarmAction, AwsAlarmActionInfo>().IncludeBase<DM.AlarmAction, AlarmActionInfo>();
            CreateMap<AwsAlarmActionInfo, DM.AwsAlarmAction>().IncludeBase<AlarmActionInfo, DM.AlarmAction>();

            CreateMap<DM.AwsKinesisAlarmAction, AwsKinesisAlarmActionInfo>().IncludeBase<DM.AlarmAction, AlarmActionInfo>();
            CreateMap<AwsKinesisAlarmActionInfo, DM.AwsKinesisAlarmAction>().IncludeBase<AlarmActionInfo, DM.AlarmAction>();

            // The SQS and SNS maps include the AwsAlarmAction map rather than AlarmAction
            // directly, so they pick up the AWS-level configuration and, through it, the
            // AlarmAction Href rule.
            CreateMap<DM.AwsSqsAlarmAction, AwsSqsAlarmActionInfo>().IncludeBase<DM.AwsAlarmAction, AwsAlarmActionInfo>();
            CreateMap<AwsSqsAlarmActionInfo, DM.AwsSqsAlarmAction>().IncludeBase<AwsAlarmActionInfo, DM.AwsAlarmAction>();

            CreateMap<DM.AwsSnsAlarmAction, AwsSnsAlarmActionInfo>().IncludeBase<DM.AwsAlarmAction, AwsAlarmActionInfo>();
            CreateMap<AwsSnsAlarmActionInfo, DM.AwsSnsAlarmAction>().IncludeBase<AwsAlarmActionInfo, DM.AwsAlarmAction>();
        }
    }
}
