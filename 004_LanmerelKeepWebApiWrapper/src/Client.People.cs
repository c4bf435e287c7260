/*
 * Client methods that wrap the Keep web API for a folder's or person's sub-resources: mobile
 * endpoints, message templates, push notifications, operation rights, Origo configuration and
 * invitations, outputs, people, addresses and elevator user settings. Most create and list calls
 * build their target from the parent's Href plus the one link whose Relation names the resource,
 * found with Single, so a parent without exactly one such link throws InvalidOperationException
 * before any request. Updates and deletes pass only the item to the shared Put and Delete helpers.
 * Most calls that build a Flurl Url on BaseAddress with FlurlClient wrap FlurlHttpException in
 * FailedOutcomeException tagged with the method name, while the person lookups turn a 404 into
 * null.
 */
using Lanmerel.Keep.Origo;
using Lanmerel.Keep.WebApi.Model;
using Flurl;
using Flurl.Http;
using Flurl.Http.Configuration;
using MongoDB.Bson;
using Newtonsoft.Json;
using Newtonsoft.Json.Bson;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
namespace Lanmerel.Keep.WebApi.Wrapper
{
  public partial class Client
  {
    public async Task<MobilePlatformAppEndpointInfo> AddMobilePlatformEndpointAsync(FolderInfo folder,MobilePlatformAppEndpointInfo item)
    {
      // Creation goes through the folder's MobilePlatformEndpoints link, but removal uses a
      // different link, DeregisterMobileApp, keyed by ARN rather than by this item.
      return await this.Post<MobilePlatformAppEndpointInfo>(item, new string[2]
      {
        folder.Href,
        (string) folder.Links.Single<Link>(x => x.Relation == "MobilePlatformEndpoints")
      });
    }
    public async Task UpdateMobilePlatformEndpointAsync(MobilePlatformAppEndpointInfo item)
    {
      await this.Put<MobilePlatformAppEndpointInfo>(item);
    }
    public async Task DeleteMobilePlatformEndpointAsync(FolderInfo folder,string endpointArn)
    {
      try
      {
        // The endpoint is identified only by the arn query parameter. The Link object is appended
        // as a path segment directly, where the helper-based methods cast it to string first.
        await new Url(this.BaseAddress).AppendPathSegment(folder.Href).AppendPathSegment(folder.Links.Single<Link>(l => l.Relation == "DeregisterMobileApp")).SetQueryParam("arn", endpointArn).WithClient(this.FlurlClient).DeleteAsync();
      }
      catch (FlurlHttpException ex)
      {
        throw new FailedOutcomeException(ex, null, "DeleteMobilePlatformEndpointAsync");
      }
    }
    public async Task<string> RegisterMobileAppEndpoint(FolderInfo folder,MobilePlatformAppEndpointRegisterRequest request)
    {
      // There is no catch here, so an HTTP failure reaches the caller as Flurl's
      // FlurlHttpException, not as FailedOutcomeException like the neighbouring direct calls. The
      // response body is read as a JSON string.
      return await new Url(this.BaseAddress).AppendPathSegment(folder.Href).AppendPathSegment(folder.Links.Single<Link>(l => l.Relation == "RegisterMobileApp")).WithClient(this.FlurlClient).PostJsonAsync(request).ReceiveJson<string>();
    }
    public Task<IEnumerable<MessageTemplateInfo>> GetMessageTemplatesAsync(FolderInfo folder)
    {
      // Listing and adding templates share the MessageTemplates link. These template methods
      // return the helper's Task directly instead of awaiting it.
      return this.Get<IEnumerable<MessageTemplateInfo>>(new string[2]
      {
        folder.Href,
        (string) folder.Links.Single<Link>(x => x.Relation == "MessageTemplates")
      });
    }
    public Task<MessageTemplateInfo> AddMessageTemplateAsync(FolderInfo folder,MessageTemplateInfo messageTemplate)
    {
      return this.Post<MessageTemplateInfo>(messageTemplate, new string[2]
      {
        folder.Href,
        (string) folder.Links.Single<Link>(x => x.Relation == "MessageTemplates")
      });
    }
    public Task UpdateMessageTemplateAsync(MessageTemplateInfo messageTemplate)
    {
      return this.Put<MessageTemplateInfo>(messageTemplate);
    }
    public Task DeleteMessageTemplateAsync(MessageTemplateInfo messageTemplate)
    {
      return this.Delete<MessageTemplateInfo>(messageTemplate);
    }
    public async Task PushNotificationAsync(FolderInfo folder,PushNotificationRequest request)
    {
      // Whatever the Post helper returns is discarded. The await only makes a failure surface to
      // the caller.
      await this.Post<PushNotificationRequest>(request, new string[2]
      {
        folder.Href,
        (string) folder.Links.Single<Link>(x => x.Relation == "PushNotifications")
      });
    }
    public async Task<IEnumerable<OperationRightInfo>> GetOperationRightsAsync(FolderInfo folder)
    {
      return await this.Get<IEnumerable<OperationRightInfo>>(new string[2]
      {
        folder.Href,
        (string) folder.Links.Single<Link>(x => x.Relation == "OperationRights")
      });
    }
    public async Task<OperationRightInfo> AddOperationRightsAsync(FolderInfo folder,string appCode,string credentialKey,OperationRightInfo item,params BaseInfo[] appliesTo)
    {
      // Because appliesTo is a params array, a call with no trailing arguments passes an empty
      // array, not null, so ObjectLinks is replaced with an empty array. Only an explicit null
      // keeps the item's existing ObjectLinks. Each target becomes an object link with the
      // AppliesTo relation.
      if (appliesTo != null)
        item.ObjectLinks = appliesTo.Select<BaseInfo, ObjectLinkItem>(x => x.AsObjectLink("AppliesTo")).ToArray<ObjectLinkItem>();
      // appCode and credentialKey travel in the params object, separate from the item body.
      return await this.PostWithParams<OperationRightInfo>(item, new
        {
            appCode = appCode,
            credentialKey = credentialKey
        }, new string[2]
      {
        folder.Href,
        (string) folder.Links.Single<Link>(x => x.Relation == "OperationRights")
      });
    }
    public async Task UpdateOperationRightsAsync(OperationRightInfo item)
    {
      await this.Put<OperationRightInfo>(item);
    }
    public async Task DeleteOperationRightsAsync(OperationRightInfo item)
    {
      await this.Delete<OperationRightInfo>(item);
    }
    public async Task<IEnumerable<VerifytRightsResponse>> VerifyOperationRightsAsync(FolderInfo folder,VerifyRightsRequest[] request)
    {
      try
      {
        // The three segments give folder Href, then the OperationRights link, then verify. The
        // whole request array is posted as one JSON array, and one response sequence is read back.
        return await new Url(this.BaseAddress).AppendPathSegments(folder.Href, folder.Links.Single<Link>(x => x.Relation == "OperationRights"), "verify").WithClient(this.FlurlClient).PostJsonAsync(request).ReceiveJson<IEnumerable<VerifytRightsResponse>>();
      }
      catch (FlurlHttpException ex)
      {
        throw new FailedOutcomeException(ex, null, "VerifyOperationRightsAsync");
      }
    }

    public async Task SetOrigoCustomerConfiguration(InstanceInfo instanceInfo, OrigoCustomerConfiguration configuration)
    {
      try
      {
        // Set, get and delete all address the same instance Href/origo/configuration URL and
        // differ only in HTTP verb.
        await new Url(this.BaseAddress).AppendPathSegment(instanceInfo.Href).AppendPathSegment("origo").AppendPathSegment("configuration").WithClient(this.FlurlClient).PostJsonAsync(configuration);
      }
      catch (FlurlHttpException ex)
      {
        throw new FailedOutcomeException(ex, null, "SetOrigoCustomerConfiguration");
      }
    }

    public async Task<OrigoCustomerConfiguration> GetOrigoCustomerConfiguration(InstanceInfo instanceInfo)
    {
      try
      {
         return await new Url(this.BaseAddress).AppendPathSegment(instanceInfo.Href).AppendPathSegment("origo").AppendPathSegment("configuration").WithClient(this.FlurlClient).GetJsonAsync<OrigoCustomerConfiguration>();
      }
      catch (FlurlHttpException ex)
      {
        throw new FailedOutcomeException(ex, null, "GetOrigoCustomerConfiguration");
      }
    }

    public async Task DeleteOrigoCustomerConfiguration(InstanceInfo instanceInfo)
    {
      try
      {
        await new Url(this.BaseAddress).AppendPathSegment(instanceInfo.Href).AppendPathSegment("origo").AppendPathSegment("configuration").WithClient(this.FlurlClient).DeleteAsync();
      }
      catch (FlurlHttpException ex)
      {
        throw new FailedOutcomeException(ex, null, "DeleteOrigoCustomerConfiguration");
      }
    }

    public async Task SendInvitation(PersonInfo personInfo, DateTime activeOn, DateTime expiresOn)
    {
      try
      {
        // The body is an anonymous object serialized with the property names activeOn and
        // expiresOn. The order of the two dates is not checked here.
        await new Url(this.BaseAddress).AppendPathSegment(personInfo.Href).AppendPathSegment("origo").AppendPathSegment("issue").WithClient(this.FlurlClient).PostJsonAsync(new
        {
          activeOn = activeOn,
          expiresOn = expiresOn
        });
      }
      catch (FlurlHttpException ex)
      {
        throw new FailedOutcomeException(ex, null, "SendInvitation");
      }
    }

    public async Task<JObject> GetPersonFromOrigo(PersonInfo personInfo)
    {
      try
      {
        // The Origo lookup result is returned as an untyped JObject, so callers read its fields by
        // name.
        return await new Url(this.BaseAddress).AppendPathSegment(personInfo.Href).AppendPathSegment("origo").AppendPathSegment("lookup").WithClient(this.FlurlClient).GetJsonAsync<JObject>();
      }
      catch (FlurlHttpException ex)
      {
        throw new FailedOutcomeException(ex, null, "GetPersonFromOrigo");
      }
    }

    public async Task<IEnumerable<OutputInfo>> GetOutputsAsync(FolderInfo folder)
    {
      // Listing and adding outputs both use the link whose Relation is Outputs2.
      return await this.Get<IEnumerable<OutputInfo>>(new string[2]
      {
        folder.Href,
        (string) folder.Links.Single<Link>(x => x.Relation == "Outputs2")
      });
    }
    public async Task<OutputInfo> AddOutputAsync(FolderInfo folder,OutputInfo item)
    {
      return await this.Post<OutputInfo>(item, new string[2]
      {
        folder.Href,
        (string) folder.Links.Single<Link>(x => x.Relation == "Outputs2")
      });
    }
    public async Task UpdateOutputAsync(OutputInfo item)
    {
      await this.Put<OutputInfo>(item);
    }
    public async Task DeleteOutputAsync(OutputInfo item)
    {
      await this.Delete<OutputInfo>(item);
    }
    public async Task<IEnumerable<PersonInfo>> GetPeopleAsync(FolderInfo folder,int page = 0,int pageSize = 1000)
    {
      // page and pageSize are passed on without checks, so zero or negative values reach the
      // server unchanged. With the defaults, one call asks for page 0 with up to 1000 people.
      return await this.GetWithParams<IEnumerable<PersonInfo>>(new
      {
        page = page,
        pageSize = pageSize
      }, new string[2]
      {
        folder.Href,
        (string) folder.Links.Single<Link>(x => x.Relation == "People")
      });
    }
    public async Task<PersonInfo> GetPersonByEmailAsync(FolderInfo folder,string email)
    {
      try
      {
        return await new Url(this.BaseAddress).AppendPathSegment(folder.Href).AppendPathSegment(folder.Links.Single<Link>(x => x.Relation == "People")).SetQueryParam("email", email).WithClient(this.FlurlClient).GetJsonAsync<PersonInfo>();
      }
      catch (FlurlHttpException ex)
      {
        // A 404 from the email lookup means no such person, so it is returned as null instead of
        // an error; every other HTTP failure is wrapped in FailedOutcomeException.
        // A missing status (no response, e.g. a network failure) is not 404 and falls through to
        // the throw.
        if (ex.Call.HttpStatus == HttpStatusCode.NotFound)
          return null;
        throw new FailedOutcomeException(ex, null, "GetPersonByEmailAsync");
      }
    }
    public async Task<PersonInfo> GetPersonByActiveCardAsync(FolderInfo folder,long card)
    {
      try
      {
        // This uses the same People link as the email lookup, told apart by the card query
        // parameter, with the same 404-to-null handling.
        return await new Url(this.BaseAddress).AppendPathSegment(folder.Href).AppendPathSegment(folder.Links.Single<Link>(x => x.Relation == "People")).SetQueryParam("card", card).WithClient(this.FlurlClient).GetJsonAsync<PersonInfo>();
      }
      catch (FlurlHttpException ex)
      {
        if (ex.Call.HttpStatus == HttpStatusCode.NotFound)
          return null;
        throw new FailedOutcomeException(ex, null, "GetPersonByActiveCardAsync");
      }
    }
    public async Task<PersonInfo> GetPersonByActiveCardRecordAsync(FolderInfo folder,int recordId)
    {
      try
      {
        // The recordId query parameter selects this lookup on the shared People link. A 404 again
        // yields null rather than an exception.
        return await new Url(this.BaseAddress).AppendPathSegment(folder.Href).AppendPathSegment(folder.Links.Single<Link>(x => x.Relation == "People")).SetQueryParam("recordId", recordId).WithClient(this.FlurlClient).GetJsonAsync<PersonInfo>();
      }
      catch (FlurlHttpException ex)
      {
        if (ex.Call.HttpStatus == HttpStatusCode.NotFound)
          return null;
        throw new FailedOutcomeException(ex, null, "GetPersonByActiveCardRecordAsync");
      }
    }
    /// <summary>
    /// Both flags default to false and are sent as query parameters, so the person is created
    /// without a mobile invite or access level unless the caller asks for them.
    /// saveUser and saveMemberships are accepted for the callers that pass them; the server's people
    /// route does not read them, so they are not sent.
    /// </summary>
    public async Task<PersonInfo> AddPersonAsync(FolderInfo folder,PersonInfo item,bool autoMobileInvite = false,
      bool autoAccessLevel = false, bool saveUser = false, bool saveMemberships = false
     )
    {
      // The person is posted to the same People link that the lookups query.
      return await this.PostWithParams<PersonInfo>(item, new
      {
        autoMobileInvite = autoMobileInvite,
        autoAccessLevel = autoAccessLevel
      }, new string[2]
      {
        folder.Href,
        (string) folder.Links.Single<Link>(x => x.Relation == "People")
      });
    }

    public async Task UpdatePersonAsync(PersonInfo item)
    {
      await this.Put<PersonInfo>(item);
    }
    public async Task<AddressInfo[]> GetAddressesForPersonAsync(PersonInfo person)
    {
      // Addresses hang off the person's own Links, not the folder's, so the person must have been
      // loaded with an Addresses link.
      return await this.Get<AddressInfo[]>(new string[2]
      {
        person.Href,
        (string) person.Links.Single<Link>(x => x.Relation == "Addresses")
      });
    }
    public async Task<AddressInfo> AddAddressAsync(PersonInfo person,AddressInfo address)
    {
      return await this.Post<AddressInfo>(address, new string[2]
      {
        person.Href,
        (string) person.Links.Single<Link>(x => x.Relation == "Addresses")
      });
    }
    public async Task UpdateAddressAsync(AddressInfo address)
    {
      await this.Put<AddressInfo>(address);
    }
    public async Task DeleteAddressAsync(AddressInfo address)
    {
      await this.Delete<AddressInfo>(address);
    }
    public async Task<ElevatorUserSettingsInfo> AddElevatorUserSettingsAsync(PersonInfo person,ElevatorUserSettingsInfo settings)
    {
      // The person and the settings are checked before their Href and ControllerKey are
      // dereferenced, so every argument check runs before any request is made.
      person.ThrowIfNull<PersonInfo>(nameof (person));
      settings.ThrowIfNull<ElevatorUserSettingsInfo>(nameof (settings));
      person.Href.ThrowIfNull<string>("Href");
      settings.ControllerKey.ThrowIfNull<string>("ControllerKey");
      IEnumerable<ElevatorUserSettingsInfo> userSettings = person.ElevatorUserSettings;
      // The duplicate check looks only at the settings already on the passed person object, and
      // nothing is fetched to refresh them. For example, if the person holds settings for
      // controller key A and the new settings also use A, ArgumentException is thrown. A null
      // ElevatorUserSettings collection skips the check.
      if (userSettings != null && userSettings.Any<ElevatorUserSettingsInfo>(x => x.ControllerKey == settings.ControllerKey))
        throw new ArgumentException("Cardholder already has settings for this controllerKey");
      // The settings are posted under the person's ElevatorUserSettings link. Update and delete
      // below take only the settings object.
      return await this.Post<ElevatorUserSettingsInfo>(settings, new string[2]
      {
        person.Href,
        (string) person.Links.Single<Link>(x => x.Relation == "ElevatorUserSettings")
      });
    }
    public async Task UpdateElevatorUserSettingsAsync(ElevatorUserSettingsInfo settings)
    {
      await this.Put<ElevatorUserSettingsInfo>(settings);
    }
    public async Task DeleteElevatorUserSettingsAsync(ElevatorUserSettingsInfo settings)
    {
      await this.Delete<ElevatorUserSettingsInfo>(settings);
    }
    public async Task<int> AddPeopleBatchAsync(FolderInfo folder,PersonInfo[] batch)
    {
      // Batch creation posts the whole array to the folder's PeopleComplex link rather than the
      // People link used for single adds, and returns the int produced by PostBatch.
      return await this.PostBatch<PersonInfo[]>(batch, new string[2]
      {
        folder.Href,
        (string) folder.Links.Single<Link>(x => x.Relation == "PeopleComplex")
      });
    }
  }
}
