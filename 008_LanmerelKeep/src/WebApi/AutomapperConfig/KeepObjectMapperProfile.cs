/*
 * Maps between the stored domain objects (KeepObject, Generic, ObjectLink, Moniker, Metadata,
 * Note, Region) and the Web API models, in both directions. AutoMapper applies these rules once
 * the profile is registered. Outgoing maps turn ids into strings, lowercase tags, build folder
 * hrefs and add a fixed set of relative links to each BaseInfo. Incoming maps ignore ids, folder
 * placement, deletion state and object links, so callers cannot set these through a model. The
 * BsonDocument-to-string converters apply wherever those two types meet.
 */
using System.Linq;

using AutoMapper;
using Lanmerel.Keep.DomainModel;
using Lanmerel.Keep.WebApi.Model;
using MongoDB.Bson;

namespace Lanmerel.Keep.WebApi.AutomapperConfig
{
    public partial class KeepObjectMapperProfile : Profile
    {
        /// <summary>
        /// The Generic maps pull their member rules from the KeepObject/BaseInfo maps through
        /// IncludeBase. Those base maps must therefore stay registered for a Generic to get its
        /// Key, Tags, folder fields and links. Generic then overrides Href with its own route, for
        /// example "/api/f/{folder}/generics/{id}".
        /// </summary>
        public KeepObjectMapperProfile()
        {
            //BaseInfo
            CreateMap<KeepObject, BaseInfo>()
                .ForMember(x => x.Href, o => { o.Ignore(); })
                .ForMember(x => x.Links, o => { o.Ignore(); })
                .ForMember(x => x.Key, o => { o.MapFrom(d => d.Id.ToString()); })
                .ForMember(x => x.Tags, o => { o.MapFrom(d => d.Tags.ToLowerArray()); })
                .ForMember(x => x.InFolderKey, o => { o.MapFrom(s => s.InFolderId.HasValue ? s.InFolderId.ToString() : null); })
                .ForMember(x => x.InFolderHref, o => { o.MapFrom(s => s.InFolderId.HasValue ? $"/api/f/{s.InFolderId}" : null); })

            //Add custom links
            .AfterMap((s, d) =>
                {
                    // All returns true on an empty list, so a fresh BaseInfo always gets the
                    // links. The guard compares Relation with ordinary string comparison, so it
                    // matches only the exact value "meta".
                    if (d.Links.All(x => x.Relation != "meta"))
                    {
                        // This runs after the member rules, so Links already holds whatever the
                        // destination started with, and AddRange appends to it. Each of the eight
                        // hrefs is a bare relative word with no leading slash.
                        d.Links.AddRange(new[]
                        {
                            new Link
                            {
                                Anchor = new Anchor(){Href = "meta", Text =  "Metadata"},
                                Relation = "Meta"
                            },
                            new Link
                            {
                                Anchor = new Anchor(){Href = "monikers", Text =  "Monikers"},
                                Relation = "Monikers"
                            },
                            new Link
                            {
                                Anchor = new Anchor(){Href = "commonname", Text =  "Common Name"},
                                Relation = "CommonName"
                            },
                            new Link
                            {
                                Anchor = new Anchor(){Href = "images", Text =  "Images"},
                                Relation = "Images"
                            },
                            new Link
                            {
                                Anchor = new Anchor(){Href = "takeownership", Text = "Take Ownership"},
                                Relation = "TakeOwnership"
                            },
                            new Link
                            {
                                Anchor = new Anchor(){Href = "connections", Text =  "Connected Objects"},
                                Relation = "Connections"
                            },
                            new Link
                            {
                                Anchor = new Anchor(){Href = "references", Text =  "Referencing Objects"},
                                Relation = "References"
                            },
                            new Link
                            {
                                Anchor = new Anchor(){Href = "notes", Text = "Notes"} ,
                                Relation = "Notes"
                            }
                        });
                    }

                });

            //BaseInfo->KeepObject
            CreateMap<BaseInfo, KeepObject>()
                .ForMember(x => x.Id, opt => opt.Ignore())
                .ForMember(x => x.InFolderId, o => { o.Ignore(); })
                .ForMember(x => x.ParentFolderIds, o => { o.Ignore(); })
                .ForMember(x => x.IsDeleted, o => { o.Ignore(); })
                .ForMember(x => x._r, o => { o.Ignore(); })
                .ForMember(x => x.InstanceScopeId, o => { o.Ignore(); })
                .ForMember(x => x.ResourceInstanceId, o => { o.Ignore(); })
                .ForMember(x => x.Tags, o => { o.MapFrom(s => s.Tags.ToLowerArray()); })
                .ForMember(x => x.ObjectLinks, o => { o.Ignore(); });

            //Moniker<->MonikerItem
            CreateMap<Moniker, MonikerItem>().ReverseMap();

            //ObjectLink->ObjectLinkItem
            CreateMap<ObjectLink, ObjectLinkItem>()
                .ForMember(d => d.LinkedObjectKey, o => { o.MapFrom(s => s.LinkedObjectId.ToString()); })
                .ForMember(d => d.Href, o => { o.Ignore(); })
                .ForMember(d => d.MetaDataBson, KeepObjectMapperProfile.s_Convert);
            //ObjectLinkItem->ObjectLink
            CreateMap<ObjectLinkItem, ObjectLink>()
                .ForMember(d => d.LinkedObjectId, o => { o.MapFrom(s => s.LinkedObjectKey.AsObjectId()); })
                .ForMember(d => d.Metadata, o => { o.Ignore(); });

            //Metadata-MetadataItem
            CreateMap<Metadata, MetadataItem>();
            // Neither direction has custom member rules, so AutoMapper pairs members by matching
            // names. The ObjectLinkItem-to-ObjectLink map ignores Metadata, so these rules are not
            // used there.
            CreateMap<MetadataItem, Metadata>();

            //Generic->GenericInfo
            CreateMap<Generic, GenericInfo>()
                    .IncludeBase<KeepObject, BaseInfo>()
                .ForMember(d => d.Href, o => { o.MapFrom(s => $"/api/f/{s.InFolderId}/generics/{s.Id}"); });
            //GenericInfo->Generic
            CreateMap<GenericInfo, Generic>()
                    .IncludeBase<BaseInfo, KeepObject>();

            //string,BsonDocument
            CreateMap<BsonDocument, string>().ConvertUsing(doc => doc.ToJson());
            // ToJson serialises a whole document to JSON text. Parse turns that text back into a
            // document and throws when the text is not a valid JSON document.
            CreateMap<string, BsonDocument>().ConvertUsing(s => BsonDocument.Parse(s));

            //NoteInfo/Note
            CreateMap<NoteInfo, Note>()
                .ForMember(d => d.Key, o => { o.Ignore(); });
            // The Note key is written out as a string, while the reverse map ignores Key, so an
            // incoming NoteInfo never sets a note's key. Href is left unset by this map.
            CreateMap<Note, NoteInfo>()
                .ForMember(d => d.Key, o => { o.MapFrom(s => s.Key.ToString()); })
                .ForMember(d => d.Href, o => { o.Ignore(); });

            //Region->Region
            CreateMap<DomainModel.Region, Model.Region>();

        }
    }
}
