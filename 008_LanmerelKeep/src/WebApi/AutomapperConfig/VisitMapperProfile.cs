/*
 * Registers AutoMapper maps that convert domain objects (visits, buildings, visitor management
 * settings, attendees) to web API models and back. Each outbound map reuses the
 * KeepObject-to-BaseInfo base map through IncludeBase and then sets Href to a folder-scoped path
 * of the form "/api/f/{folder}/{collection}/{id}". The visit map builds Host and Attendees from
 * the visit's ObjectLinks, matched by Relation, and gives every person the same seven relative
 * navigation links. After mapping it appends Host, Attendees and Status links to the visit.
 * Inbound maps add only the base mapping, except the attendee map, which turns PersonKey back into
 * PersonId.
 */
using AutoMapper;
using DomainModel = Lanmerel.Keep.DomainModel;
using MongoDB.Bson;
using System;
using System.Linq;
using WebApiModel = Lanmerel.Keep.WebApi.Model;

namespace Lanmerel.Keep.WebApi.AutomapperConfig
{
    public class VisitMapperProfile : Profile
    {
        /// <summary>
        /// All maps are registered here in the constructor, and each direction has its own
        /// CreateMap call rather than a ReverseMap, so a change to one direction does not carry
        /// over to the other.
        /// </summary>
        public VisitMapperProfile()
        {
            // Visit to VisitInfo runs the base map first, then the member rules below, and finally
            // the AfterMap step that can append links to the result.
            CreateMap<DomainModel.Visit, WebApiModel.VisitInfo>()
                .IncludeBase<DomainModel.KeepObject, WebApiModel.BaseInfo>()
                .ForMember(x => x.Href, o => {
                        // string.Format calls ToString on both ids; a visit with InFolderId "f1"
                        // and Id "v9" gets Href "/api/f/f1/visits/v9".
                        o.MapFrom(s => string.Format("/api/f/{0}/visits/{1}", s.InFolderId, s.Id));
                    })
                .ForMember(x => x.Host, o => {
                        o.Ignore();
                    })
                .ForMember(x => x.Host, o => o.MapFrom(s => 
                        s.ObjectLinks.Where(x => x.Relation == "Host").Select(p => new WebApiModel.PersonInfo { 
                            Href = string.Format("/api/f/{0}/people/{1}", s.InFolderId, p.LinkedObjectId), 
                            Key = p.LinkedObjectId.ToString(),
                            CommonName = p.CommonName,
                            Links = new System.Collections.Generic.List<WebApiModel.Link>
                            {
                                new WebApiModel.Link
                                { 
                                    // These anchor hrefs are bare relative segments with no folder
                                    // or person prefix. The same seven links are built again for
                                    // each attendee further down, so adding or renaming one means
                                    // changing both lists.
                                    Anchor = new WebApiModel.Anchor {
                                        Href = "addresses",
                                        Text = "Addresses"
                                    },
                                    Relation = "Addresses"
                                },
                                new WebApiModel.Link
                                { 
                                    Anchor = new WebApiModel.Anchor {
                                        Href = "accesslevels",
                                        Text = "Access Levels"
                                    },
                                    Relation = "AccessLevels"
                                },
                                new WebApiModel.Link
                                { 
                                    Anchor = new WebApiModel.Anchor {
                                        Href = "cards",
                                        Text = "Card Assignments"
                                    },
                                    Relation = "Cards"
                                },
                                new WebApiModel.Link
                                { 
                                    Anchor = new WebApiModel.Anchor {
                                        Href = "meta",
                                        Text = "Metadata"
                                    },
                                    Relation = "Meta"
                                },
                                new WebApiModel.Link
                                { 
                                    Anchor = new WebApiModel.Anchor {
                                        Href = "monikers",
                                        Text = "Monikers"
                                    },
                                    Relation = "Monikers"
                                },
                                new WebApiModel.Link
                                { 
                                    Anchor = new WebApiModel.Anchor {
                                        Href = "commonname",
                                        Text = "Common Name"
                                    },
                                    Relation = "CommonName"
                                },
                                new WebApiModel.Link
                                { 
                                    Anchor = new WebApiModel.Anchor {
                                        Href = "images",
                                        Text = "Images"
                                    },
                                    Relation = "Images"
                                },
                            }
                        }).FirstOrDefault()
                    ))
                .ForMember(x => x.Attendees, o => o.MapFrom(s => 
                        s.ObjectLinks.Where(x => x.Relation == "Attendee").Select(p => new WebApiModel.AttendeeItem {
                            Status = p.Metadata != null && p.Metadata.Contains("Status") && p.Metadata["Status"].IsInt32 ? (WebApiModel.AttendeeStatus)p.Metadata["Status"].AsInt32 : 0,
                            Person = new WebApiModel.PersonInfo {
                                    Href = string.Format("/api/f/{0}/people/{1}", s.InFolderId, p.LinkedObjectId), 
                                    Key = p.LinkedObjectId.ToString(), 
                                    CommonName = p.CommonName,
                                    Links = new System.Collections.Generic.List<WebApiModel.Link>
                                    {
                                        new WebApiModel.Link
                                        { 
                                            // The same seven relative links as for the host,
                                            // created fresh for each attendee, so no Link objects
                                            // are shared between people.
                                            Anchor = new WebApiModel.Anchor {
                                                Href = "addresses",
                                                Text = "Addresses"
                                            },
                                            Relation = "Addresses"
                                        },
                                        new WebApiModel.Link
                                        { 
                                            Anchor = new WebApiModel.Anchor {
                                                Href = "accesslevels",
                                                Text = "Access Levels"
                                            },
                                            Relation = "AccessLevels"
                                        },
                                        new WebApiModel.Link
                                        { 
                                            Anchor = new WebApiModel.Anchor {
                                                Href = "cards",
                                                Text = "Card Assignments"
                                            },
                                            Relation = "Cards"
                                        },
                                        new WebApiModel.Link
                                        { 
                                            Anchor = new WebApiModel.Anchor {
                                                Href = "meta",
                                                Text = "Metadata"
                                            },
                                            Relation = "Meta"
                                        },
                                        new WebApiModel.Link
                                        { 
                                            Anchor = new WebApiModel.Anchor {
                                                Href = "monikers",
                                                Text = "Monikers"
                                            },
                                            Relation = "Monikers"
                                        },
                                        new WebApiModel.Link
                                        { 
                                            Anchor = new WebApiModel.Anchor {
                                                Href = "commonname",
                                                Text = "Common Name"
                                            },
                                            Relation = "CommonName"
                                        },
                                        new WebApiModel.Link
                                        { 
                                            Anchor = new WebApiModel.Anchor {
                                                Href = "images",
                                                Text = "Images"
                                            },
                                            Relation = "Images"
                                        },
                                    }
                                }
                        }) 
                    )
                )
                .AfterMap((s, d) => {
                        // Links must already be non-null here, because All is called on it
                        // directly. Only the "Host" relation is checked, so if Host is present the
                        // Attendees and Status links are not added either. This also stops a
                        // second mapping into the same destination from appending the three links
                        // again.
                        if (d.Links.All(x => x.Relation != "Host"))
                        {
                            // AddRange appends these after whatever links the base map produced,
                            // in the order Host, Attendees, Status.
                            d.Links.AddRange(new WebApiModel.Link[] {
                                new WebApiModel.Link
                                { 
                                    // Like the person links, these hrefs are relative segments
                                    // ("host", "attendees", "status"), not full API paths.
                                    Anchor = new WebApiModel.Anchor {
                                        Href = "host",
                                        Text = "Host"
                                    },
                                    Relation = "Host"
                                },
                                new WebApiModel.Link
                                { 
                                    Anchor = new WebApiModel.Anchor {
                                        Href = "attendees",
                                        Text = "Attendees"
                                    },
                                    Relation = "Attendees"
                                },
                                new WebApiModel.Link
                                { 
                                    Anchor = new WebApiModel.Anchor {
                                        Href = "status",
                                        Text = "Status"
                                    },
                                    Relation = "Status"
                                }
                            });
                        }
                    });

            // The inbound visit map sets no member rules, so apart from the base members it relies
            // on AutoMapper's matching of members by name. Href, Host and Attendees get no special
            // handling.
            CreateMap<WebApiModel.VisitInfo, DomainModel.Visit>()
                .IncludeBase<WebApiModel.BaseInfo, DomainModel.KeepObject>();

            // The inbound building map only applies the BaseInfo-to-KeepObject base map and name
            // matching.
            CreateMap<WebApiModel.BuildingInfo, DomainModel.Building>()
                .IncludeBase<WebApiModel.BaseInfo, DomainModel.KeepObject>();

            // The outbound building map follows the same pattern as the visit map but uses the
            // "buildings" collection segment and adds no extra links.
            CreateMap<DomainModel.Building, WebApiModel.BuildingInfo>()
                .IncludeBase<DomainModel.KeepObject, WebApiModel.BaseInfo>()
                .ForMember(x => x.Href, o => {
                        // For a building with InFolderId "f1" and Id "b4", the resulting Href is
                        // "/api/f/f1/buildings/b4".
                        o.MapFrom(s => string.Format("/api/f/{0}/buildings/{1}", s.InFolderId, s.Id));
                    });

            // The inbound settings map has no member rules beyond the base map.
            CreateMap<WebApiModel.VisitorManagementSettingsInfo, DomainModel.VisitorManagementSettings>()
                .IncludeBase<WebApiModel.BaseInfo, DomainModel.KeepObject>();

            // The outbound settings map only adds Href on top of the base map.
            CreateMap<DomainModel.VisitorManagementSettings, WebApiModel.VisitorManagementSettingsInfo>()
                .IncludeBase<DomainModel.KeepObject, WebApiModel.BaseInfo>()
                .ForMember(x => x.Href, o => {
                        // The collection segment is the single lowercase word
                        // "visitormanagementsettings", and it must match whatever route serves
                        // these objects.
                        o.MapFrom(s => string.Format("/api/f/{0}/visitormanagementsettings/{1}", s.InFolderId, s.Id));
                    });

            // Attendee objects mapped here are standalone domain attendees. They differ from the
            // AttendeeItem entries that the visit map builds from ObjectLinks.
            CreateMap<DomainModel.Attendee, WebApiModel.AttendeeInfo>()
                .IncludeBase<DomainModel.KeepObject, WebApiModel.BaseInfo>()
                .ForMember(x => x.PersonKey, o => {
                        // PersonId becomes its string form in PersonKey. The inbound map below
                        // turns it back with AsObjectId, so the two conversions must stay
                        // matching.
                        o.MapFrom(s => s.PersonId.ToString());
                    })
                .ForMember(x => x.Href, o => {
                        // For an attendee with InFolderId "f1" and Id "a2", the resulting Href is
                        // "/api/f/f1/attendees/a2".
                        o.MapFrom(s => string.Format("/api/f/{0}/attendees/{1}", s.InFolderId, s.Id));
                    });
            // The inbound attendee map overrides only PersonId; all other members come from the
            // base map and name matching.
            CreateMap<WebApiModel.AttendeeInfo, DomainModel.Attendee>()
                .IncludeBase<WebApiModel.BaseInfo, DomainModel.KeepObject>()
                .ForMember(x => x.PersonId, o => {
                        // PersonKey is passed to the AsObjectId extension to rebuild PersonId,
                        // which reverses the ToString used in the outbound map.
                        o.MapFrom(s => DomainModel.ExtensionMethods.AsObjectId(s.PersonKey));
                    });
        }
    }
}
