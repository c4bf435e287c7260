/*
 * Registers the AutoMapper maps, in both directions, between the Web API's event models and the
 * Keep domain model. Outbound event messages get string keys and a folder-scoped Href. Their app
 * and event type keys are read from named relations, and their BSON payload is sent as base64.
 * Inbound, that base64 is decoded back into a BsonDocument, and the ids, relations and other
 * listed domain fields are ignored. Event types, alarm definitions and event destinations reuse
 * the KeepObject/BaseInfo configuration through IncludeBase, and the concrete AWS destination maps
 * build on the CustomEventDestination maps. Some outbound maps append hypermedia links in
 * AfterMap, which runs once member mapping is done.
 */
#region Using Directives

using System.Collections.Generic;
using System.Linq;

using AutoMapper;

using MongoDB.Bson;

using Lanmerel.Keep.WebApi.Model;

#endregion

namespace Lanmerel.Keep.WebApi.AutomapperConfig
{
    /// <summary>
    /// AutoMapper mappings for Events controllers.
    /// </summary>
    public class EventMapperProfile: Profile
    {
        #region Constructors and Finalizers

        /// <summary>
        /// Initializes a new instance of the EventMapperProfile class.
        /// </summary>
        public EventMapperProfile()
        {
            // Inbound event mapping. Every domain member listed here is ignored, so ids, folder
            // placement, relations, monikers, metadata, links, acknowledgements, expiry and notes
            // keep whatever the destination already holds. Members not listed are matched by name
            // as usual in AutoMapper. EventData is the only member built by hand:
            // EventDataBsonBase64 is decoded through ToBsonDocumentFromBase64. This mirrors the
            // outbound map below, which base64-encodes EventData.ToBson(), so a payload can make
            // the round trip.
            this.CreateMap<EventMessageData, Keep.DomainModel.EventMessage>()
                .ForMember(x => x.Id, o => o.Ignore())
                .ForMember(x => x.InFolderId, o => o.Ignore())
                .ForMember(x => x.InstanceScopeId, o => o.Ignore())
                .ForMember(x => x.ResourceInstanceId, o => o.Ignore())
                .ForMember(x => x.AppId, o => o.Ignore())
                .ForMember(x => x.EventTypeId, o => o.Ignore())
                .ForMember(x => x._r, o => o.Ignore())
                .ForMember(x => x.ParentFolderIds, o => o.Ignore())
                .ForMember(x => x.CommonName, o => o.Ignore())
                .ForMember(x => x.IsDeleted, o => o.Ignore())
                .ForMember(x => x.Monikers, o => o.Ignore())
                .ForMember(x => x.Metadata, o => o.Ignore())
                .ForMember(x => x.ObjectLinks, o => o.Ignore())
                .ForMember(x => x.AlarmAcknowledgements, o => o.Ignore())
                .ForMember(x => x.ExpiresOn, o => o.Ignore())
                .ForMember(x => x.Notes, o => o.Ignore())
                .ForMember(x => x.EventData, e => e.MapFrom(s => Keep.DomainModel.ExtensionMethods.ToBsonDocumentFromBase64(s.EventDataBsonBase64)));

            // Outbound event mapping. Key, folder key and Href all come from the stored ids. App
            // and event type keys are read from the "PublishingApp" and "PublishingEventType"
            // relations, not from AppId or EventTypeId. Links is ignored here and filled in by
            // AfterMap. The BSON payload goes out as base64 (the events routes, the hub push).
            this.CreateMap<Keep.DomainModel.EventMessage, EventMessageData>()
                .ForMember(d => d.InFolderKey, o => o.MapFrom(s => s.InFolderId.ToString()))
                .ForMember(d => d.Href, o => o.MapFrom(s => string.Format("/api/f/{0}/events/{1}", s.InFolderId, s.Id)))
                .ForMember(d => d.Links, o => o.Ignore())
                .ForMember(d => d.Key, o => o.MapFrom(s => s.Id.ToString()))
                .ForMember(d => d.AppKey, o => o.MapFrom(s => s.GetRelation("PublishingApp").LinkedObjectId.ToString()))
                .ForMember(d => d.EventTypeKey, o => o.MapFrom(s => s.GetRelation("PublishingEventType").LinkedObjectId.ToString()))
                .ForMember(d => d.EventDataBsonBase64, o => o.MapFrom((s, d) => s.EventData == null ? null : System.Convert.ToBase64String(s.EventData.ToBson())))
                .AfterMap((s, d) =>
                          {
                              // This AfterMap runs after all members are mapped. Because Links is
                              // ignored above, the list it inspects and extends is the one the
                              // destination already held when mapping started.
                              if (d.Links.All(x => x.Relation != "Acknowlegements"))
                              {
                                  // Both links are appended together. Their Href values are
                                  // relative ("acknowledgements", "connections") with no leading
                                  // slash, unlike the absolute Href built above.
                                  d.Links.AddRange(new[]
                                                   {
                                                       new Link
                                                       {
                                                           // Each Link pairs an Anchor, holding the relative
                                                           // href and its display text, with a Relation name
                                                           // that identifies the link.
                                                           Anchor = new Anchor
                                                                    {
                                                                        Href = "acknowledgements", 
                                                                        Text = "Acknowledgements"
                                                                    }, 
                                                           Relation = "Acknowledgements"
                                                       }, 
                                                       new Link
                                                       {
                                                           Anchor = new Anchor
                                                                    {
                                                                        Href = "connections", 
                                                                        Text = "Connected Objects"
                                                                    }, 
                                                           Relation = "Connections"
                                                       }, 
                                                   });
                              }
                          });


            // Summary rows for event lists. The three ids are turned into strings with ToString,
            // and all other members are matched by name. The destination's InfolderKey is spelled
            // with a lowercase f, so it is named explicitly rather than left to name matching
            // against InFolderId.
            this.CreateMap<Keep.DomainModel.EventMessageSummary, EventMessageSummaryItem>()
                .ForMember(d => d.Key, o => o.MapFrom(s => s.Id.ToString()))
                .ForMember(d => d.InfolderKey, o => o.MapFrom(s => s.InFolderId.ToString()))
                .ForMember(d => d.EventSourceKey, o => o.MapFrom(s => s.EventSourceId.ToString()));
                

            // IncludeBase pulls in the member configuration of the KeepObject to BaseInfo map, so
            // only Href is added here. For example, folder id F and event type id T produce
            // "/api/f/F/eventtypes/T", and string.Format calls ToString on each id.
            this.CreateMap<Keep.DomainModel.EventType, EventTypeInfo>()
                .IncludeBase<Keep.DomainModel.KeepObject, BaseInfo>()
                .ForMember(x => x.Href, opt => opt.MapFrom(s => string.Format("/api/f/{0}/eventtypes/{1}", s.InFolderId, s.Id)));
            // The reverse map reuses the BaseInfo to KeepObject configuration. SourceAppId is
            // ignored, so an incoming EventTypeInfo never sets it and the destination keeps its
            // existing value.
            this.CreateMap<EventTypeInfo, Keep.DomainModel.EventType>()
                .IncludeBase<BaseInfo, Keep.DomainModel.KeepObject>()
                .ForMember(x => x.SourceAppId, opt => opt.Ignore());

            // Key is ignored when an acknowledgement comes in, so the domain object's existing Key
            // is kept rather than overwritten from the request item.
            this.CreateMap<AlarmAcknowledgementItem, Keep.DomainModel.AlarmAcknowlegement>()
                .ForMember(d => d.Key, o => o.Ignore());

            // Outbound, the domain Key is rendered with ToString. All other acknowledgement
            // members are matched by name.
            this.CreateMap<Keep.DomainModel.AlarmAcknowlegement, AlarmAcknowledgementItem>()
                .ForMember(d => d.Key, o => o.MapFrom(s => s.Key.ToString()));

            // The alarm definition mapping inherits the KeepObject to BaseInfo configuration, sets
            // an absolute Href of the form "/api/f/{folder}/alarmdefinitions/{id}", and then
            // appends collection links in AfterMap.
            this.CreateMap<Keep.DomainModel.AlarmDefinition, AlarmDefinitionInfo>()
                .IncludeBase<Keep.DomainModel.KeepObject, BaseInfo>()
                .ForMember(x => x.Href, opt => opt.MapFrom(s => string.Format("/api/f/{0}/alarmdefinitions/{1}", s.InFolderId, s.Id)))
                .AfterMap((s, d) =>
                          {
                              // The six links are added only when no existing link carries the
                              // "AppliesTo" relation. If any link has that relation, none of the
                              // six is appended.
                              if (d.Links.All(x => x.Relation != "AppliesTo"))
                              {
                                  // The links are appended in this fixed order: event sources,
                                  // event types, email template, text template, subscribers, alarm
                                  // actions.
                                  d.Links.AddRange(new[]
                                                   {
                                                       new Link
                                                       {
                                                           // Each Href here is a relative path under
                                                           // "collections/", which sits beside the absolute
                                                           // Href set on the item itself.
                                                           Anchor = new Anchor
                                                                    {
                                                                        Href = "collections/eventsources", 
                                                                        Text = "Event Sources"
                                                                    }, 
                                                           Relation = "EventSources"
                                                       }, 
                                                       new Link
                                                       {
                                                           Anchor = new Anchor
                                                                    {
                                                                        Href = "collections/eventtypes", 
                                                                        Text = "Event Types"
                                                                    }, 
                                                           Relation = "EventTypes"
                                                       }, 
                                                       new Link
                                                       {
                                                           Anchor = new Anchor
                                                                    {
                                                                        Href = "collections/emailtemplate", 
                                                                        Text = "Email Template"
                                                                    }, 
                                                           Relation = "EmailTemplate"
                                                       }, 
                                                       new Link
                                                       {
                                                           Anchor = new Anchor
                                                                    {
                                                                        Href = "collections/texttemplate", 
                                                                        Text = "Text Template"
                                                                    }, 
                                                           Relation = "TextTemplate"
                                                       }, 
                                                       new Link
                                                       {
                                                           Anchor = new Anchor
                                                                    {
                                                                        Href = "collections/subscribers", 
                                                                        Text = "Subscribers"
                                                                    }, 
                                                           Relation = "Subscribers"
                                                       }, 
                                                       new Link
                                                       {
                                                           Anchor = new Anchor
                                                                    {
                                                                        Href = "collections/alarmactions", 
                                                                        Text = "Alarm Actions"
                                                                    }, 
                                                           Relation = "AlarmActions"
                                                       }
                                                   });
                              }
                          });

            // The reverse alarm definition map adds nothing beyond the BaseInfo to KeepObject
            // configuration, and all other members are matched by name.
            this.CreateMap<AlarmDefinitionInfo, Keep.DomainModel.AlarmDefinition>()
                .IncludeBase<BaseInfo, Keep.DomainModel.KeepObject>();

            // The base destination mapping sets Href to
            // "/api/f/{folder}/customeventdestinations/{id}". The concrete destination maps below
            // include this map, so they share the same Href format.
            this.CreateMap<Keep.DomainModel.CustomEventDestination, CustomEventDestinationInfo>()
                .IncludeBase<Keep.DomainModel.KeepObject, BaseInfo>()
                .ForMember(x => x.Href, o => o.MapFrom(s => string.Format("/api/f/{0}/customeventdestinations/{1}", s.InFolderId, s.Id)));

            // The reverse base destination map only includes the BaseInfo to KeepObject
            // configuration. The concrete inbound maps below build on it.
            this.CreateMap<CustomEventDestinationInfo, Keep.DomainModel.CustomEventDestination>()
                .IncludeBase<BaseInfo, Keep.DomainModel.KeepObject>();

            // The AWS destination maps declare no members of their own. Each inherits the
            // CustomEventDestination configuration, including its Href, and any extra members are
            // matched by name.
            this.CreateMap<Keep.DomainModel.CustomAwsEventDestination, CustomAwsEventDestinationInfo>()
                .IncludeBase<Keep.DomainModel.CustomEventDestination, CustomEventDestinationInfo>();
            // Inbound counterpart of the map above. It inherits the CustomEventDestinationInfo to
            // CustomEventDestination configuration.
            this.CreateMap<CustomAwsEventDestinationInfo, Keep.DomainModel.CustomAwsEventDestination>()
                .IncludeBase<CustomEventDestinationInfo, Keep.DomainModel.CustomEventDestination>();

            // The Kinesis destination uses the same pattern: it inherits the base destination map
            // and adds no member rules.
            this.CreateMap<Keep.DomainModel.AwsKinesisEventDestination, AwsKinesisEventDestinationInfo>()
                .IncludeBase<Keep.DomainModel.CustomEventDestination, CustomEventDestinationInfo>();
            // Inbound Kinesis mapping. It inherits the base inbound destination configuration
            // unchanged.
            this.CreateMap<AwsKinesisEventDestinationInfo, Keep.DomainModel.AwsKinesisEventDestination>()
                .IncludeBase<CustomEventDestinationInfo, Keep.DomainModel.CustomEventDestination>();
            // The SNS destination inherits the base destination map, so its Href also points at
            // the customeventdestinations route.
            this.CreateMap<Keep.DomainModel.AwsSnsEventDestination, AwsSnsEventDestinationInfo>()
                .IncludeBase<Keep.DomainModel.CustomEventDestination, CustomEventDestinationInfo>();
            // Inbound SNS mapping. It inherits the base inbound destination configuration
            // unchanged.
            this.CreateMap<AwsSnsEventDestinationInfo, Keep.DomainModel.AwsSnsEventDestination>()
                .IncludeBase<CustomEventDestinationInfo, Keep.DomainModel.CustomEventDestination>();
            // The SQS destination inherits the base destination map and adds no member rules.
            this.CreateMap<Keep.DomainModel.AwsSqsEventDestination, AwsSqsEventDestinationInfo>()
                .IncludeBase<Keep.DomainModel.CustomEventDestination, CustomEventDestinationInfo>();
            // Inbound SQS mapping. It inherits the base inbound destination configuration, which
            // completes the set of paired destination maps.
            this.CreateMap<AwsSqsEventDestinationInfo, Keep.DomainModel.AwsSqsEventDestination>()
                .IncludeBase<CustomEventDestinationInfo, Keep.DomainModel.CustomEventDestination>();
        }

        #endregion
    }
}
