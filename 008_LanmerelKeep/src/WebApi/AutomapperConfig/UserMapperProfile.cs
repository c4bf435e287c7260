/*
 * Configures AutoMapper conversions both ways between operation rights, groups and users and their
 * API info types. Each outbound map reuses the KeepObject-to-BaseInfo base map and builds an Href
 * from the folder id and object id. Group and user maps then append relation links. The inbound
 * user map ignores password, login-tracking, membership, EULA and secret members, so mapping from
 * UserInfo leaves those values on the User untouched.
 */
using AutoMapper;
using Lanmerel.Keep.DomainModel;
using Lanmerel.Keep.WebApi.Model;
using System.Linq;

namespace Lanmerel.Keep.WebApi.AutomapperConfig
{
  public class UserMapperProfile : Profile
  {
    public UserMapperProfile()
    {
      // Href example: with InFolderId 7 and Id 42, this gives /api/f/7/operationrights/42.
      this.CreateMap<OperationRight, OperationRightInfo>()
        .IncludeBase<KeepObject, BaseInfo>()
        .ForMember(x => x.Href,
          o => o.MapFrom(s => $"/api/f/{s.InFolderId}/operationrights/{s.Id}"));

      this.CreateMap<OperationRightInfo, OperationRight>()
        .IncludeBase<BaseInfo, KeepObject>();

      this.CreateMap<Group, GroupInfo>()
        .IncludeBase<KeepObject, BaseInfo>()
        .ForMember(x => x.Href,
          o => o.MapFrom(s => $"/api/f/{s.InFolderId}/groups/{s.Id}"))
        .AfterMap((s, d) =>
      {
        // The Users link is added only when no link with that relation exists yet, so mapping onto
        // a destination that already has one adds no second copy.
        if (d.Links.All(x => x.Relation != "Users"))
        {
          d.Links.Add(new Link
          {
            Anchor = new Anchor
            {
              Href = "users",
              Text = "Users"
            },
            Relation = "Users"
          });
        }
      });

      this.CreateMap<GroupInfo, Group>()
        .IncludeBase<BaseInfo, KeepObject>();

      // TwoFactorEnabled is derived: it is true exactly when EncodedSecret is neither null nor
      // empty.
      this.CreateMap<User, UserInfo>()
        .IncludeBase<KeepObject, BaseInfo>()
        .ForMember(x => x.Href,
          o => o.MapFrom(s => $"/api/f/{s.InFolderId}/users/{s.Id}"))
        .ForMember(x => x.TwoFactorEnabled, o => o.MapFrom(s => !string.IsNullOrEmpty(s.EncodedSecret)))
        .AfterMap((s, d) =>
      {
        // Only the Groups relation is checked, but three links are added together, so if Groups is
        // already present, none of the three are added.
        if (d.Links.All(x => x.Relation != "Groups"))
        {
          d.Links.AddRange(new[]{ new Link
          {
            Anchor = new Anchor
            {
              Href = "groups",
              Text = "Member Of"
            },
            Relation = "Groups"
          }, new Link
          {
            Anchor = new Anchor
            {
              Href = "password",
              Text = "Set Password"
            },
            Relation = "SetPassword"
          },new Link
          {
            Anchor = new Anchor
            {
              Href = "person",
              Text = "Person"
            },
            Relation = "Person"
          }});
        }
      });

      // The ignored members receive no value from UserInfo, so they keep whatever the destination
      // User already holds.
      this.CreateMap<UserInfo, User>()
        .IncludeBase<BaseInfo, KeepObject>()
        .ForMember(x => x.PasswordSalt, o => o.Ignore())
        .ForMember(x => x.PasswordHash, o => o.Ignore())
        .ForMember(x => x.MemberOf, o => o.Ignore())
        .ForMember(x => x.FailedLoginCount, o => o.Ignore())
        .ForMember(x => x.LastFailedOn, o => o.Ignore())
        .ForMember(x => x.LastLoginOn, o => o.Ignore())
        .ForMember(x => x.LastActivityOn, o => o.Ignore())
        .ForMember(x => x.LastPasswordChange, o => o.Ignore())
        .ForMember(x => x.PasswordHashHistory, o => o.Ignore())
        .ForMember(x => x.AcceptedEULA, o => o.Ignore())
        .ForMember(x => x.EncodedSecret, o => o.Ignore())
        ;
    }
  }
}
