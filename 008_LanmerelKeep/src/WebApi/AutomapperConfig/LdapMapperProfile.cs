/*
 * Configures AutoMapper conversions in both directions between the LDAP agent and LDAP query
 * domain objects and their API models. Each pair reuses the shared KeepObject/BaseInfo member
 * rules through IncludeBase. The domain-to-model direction also builds the resource Href from the
 * folder and object ids, then appends navigation links in an AfterMap step.
 */
using System.Linq;
using AutoMapper;
using Lanmerel.Keep.DomainModel;
using Lanmerel.Keep.WebApi.Model;

namespace Lanmerel.Keep.WebApi.AutomapperConfig
{
    public class LdapMapperProfile:Profile
    {
        public LdapMapperProfile()
        {
            CreateMap<LdapAgentInfo, LdapAgent>().IncludeBase<BaseInfo, KeepObject>();
            // Href is built from the source, so an agent with InFolderId 3 and Id 9 gets
            // "/api/f/3/ldapagents/9". The link is appended only when no existing link has the
            // exact, case-sensitive relation "ldapqueries".
            CreateMap<LdapAgent, LdapAgentInfo>().IncludeBase<KeepObject, BaseInfo>()
                .ForMember(d => d.Href,
                           o => o.MapFrom(s => $"/api/f/{s.InFolderId}/ldapagents/{s.Id}"))
                           .AfterMap((s, d) =>
                           {
                               if (d.Links.All(x => x.Relation != "ldapqueries"))
                               {
                                   d.Links.AddRange(new[]
                                   {
                                        new Link{Anchor = new Anchor{Href = "ldapqueries", Text = "Ldap Queries"}, Relation = "LdapQuery"}
                                   });
                               }
                           });

            CreateMap<LdapQueryInfo, LdapQuery>().IncludeBase<BaseInfo, KeepObject>();
            // Href follows the same pattern under "ldapqueries". Both sync links are added
            // together, and only when no link already has relation "lastsynctime".
            CreateMap<LdapQuery, LdapQueryInfo>().IncludeBase<KeepObject, BaseInfo>()
                .ForMember(d => d.Href,
                           o => o.MapFrom(s => $"/api/f/{s.InFolderId}/ldapqueries/{s.Id}"))
                           .AfterMap((s, d) =>
                           {
                               if (d.Links.All(x => x.Relation != "lastsynctime"))
                               {
                                   d.Links.AddRange(new[]
                                   {
                                        new Link{Anchor = new Anchor{Href = "lastsynctime", Text = "Set Last Sync Time"}, Relation = "LastSyncTime"},
                                        new Link{Anchor = new Anchor{Href = "lastusnchanged", Text = "Set Last Usn-Changed"}, Relation = "LastUsnChanged"}
                                   });
                               }
                           });
        }
    }
}
