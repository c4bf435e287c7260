/*
 * Receives Origo callback POSTs for a folder, parses the JSON body and updates the stored Origo id
 * mapping for each listed invitation and credential through the root repository. When a credential
 * update succeeds with status ISSUED and the mapping's cached data holds a numeric card number, it
 * creates a card assignment for the mapped person, publishes an ObjectMod event and answers 201
 * with the new card at once. Otherwise the raw body is published as a CallbackReceived event and
 * 200 is returned. Any exception while parsing or processing yields 400 with the exception's type
 * name and message.
 */
using Lanmerel.Keep.DomainModel;
using Lanmerel.Keep.Origo;
using Lanmerel.Keep.WebApi.Model;
using MongoDB.Bson;
using Newtonsoft.Json.Linq;
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web.Http;


namespace Lanmerel.Keep.WebApi.Controllers {
  [RoutePrefix("api/f/{folderId}/origocallback")]
  public class OrigoCallbackController : ApiController {
    /// <summary>
    /// Holds the repository taken from RootRepo of the injected IRootRepository; its CurrentUser
    /// and CurrentInstance feed the published events.
    /// </summary>
    private IRepository _rootRepository;
    private AutoMapper.IMapper _mapper;

    private ISendMessage _messageService;

    public OrigoCallbackController(
        IRootRepository rootRepository,
        AutoMapper.IMapper mapper,
        ISendMessage messageService) {
      _rootRepository = rootRepository.RootRepo;
      _mapper = mapper;
      _messageService = messageService;
    }

    [Route()]
    [HttpPost]
    public async Task<IHttpActionResult> ReceiveOrigoCallback(
        string folderId,
        HttpRequestMessage content
        ) {

      // The body is read as a raw string so the same text can be parsed here and republished
      // unchanged in the CallbackReceived event at the end.
      var data = await content.Content.ReadAsStringAsync();

      // A failure in this block, such as malformed JSON or an invitation without "id", returns 400
      // and skips the CallbackReceived event below.
      try {
        JObject objBody = JObject.Parse(data);

        Serilog.Log.Information("{module} Received Origo Callback POST {callback}", nameof(OrigoCallbackController), objBody.ToString());

        // A missing key gives null through ?., and the loops substitute an empty JArray, so an
        // absent section does nothing.
        JArray invitations = objBody["invitations"]?.Value<JArray>();
        JArray credentialContainers = objBody["credentialContainers"]?.Value<JArray>();
        JArray credentials = objBody["credentials"]?.Value<JArray>();

        //:: Note that there will be separate callbacks for both invites and cards
        // no need to check on both, as these loops will cycle once at most

        foreach (var invite in invitations ?? new JArray()) {
          // find the Id (don't care about the url)
          var id = invite["id"].Value<long>();
          // The invitation's status is stored on its mapping; the returned tuple is discarded, so
          // a failed invitation update is not logged.
          var status = invite["status"].Value<string>();
          await _rootRepository.UpdateOrigoIdMappingFor(folderId.AsObjectId(), id, "OrigoUserInvitation", status);
        }

        // Every credential's mapping gets its new status, but only a successful update whose
        // status is exactly "ISSUED" (case-sensitive) goes on to create a card.
        foreach (var credential in credentials ?? new JArray()) {
          var id = credential["id"].Value<long>();
          var status = credential["status"].Value<string>();
          var (success, map, failedReason) = await _rootRepository.UpdateOrigoIdMappingFor(folderId.AsObjectId(), id, "OrigoCredential", status);
          if (success) {
            if (status == "ISSUED") {
              if (map.OrigoData is OrigoCredential credentialData) {
                // The card number comes from the data cached on the mapping, not from the
                // callback; "12345" becomes 12345 and is used as both encoded and display number,
                // while non-numeric text is logged and the loop continues.
                if (long.TryParse(credentialData.cardNumber, out long encodedCardNumber)) {
                  // The person is found by the PersonId stored on the mapping.
                  var person = await _rootRepository.OpenGetByIdAsync<Person>(map.PersonId, null, true);
                  var info = _mapper.Map<PersonInfo>(person);
                  var carda = new CardAssignment {
                    EncodedCardNumber = encodedCardNumber,
                    DisplayCardNumber = encodedCardNumber.ToString(),
                    ActiveOn = credentialData.activeOn,
                    ExpiresOn = credentialData.expiresOn,
                    OrigoCredentialId = id,
                  };
                  // The card is stored under the person's own folder, while the Href and event
                  // links below are built from the route folderId.
                  var cardCreateId = await _rootRepository.AddCardAssignment(person.InFolderId.ToString(), person.Id.ToString(), carda);
                  var card = _mapper.Map<CardAssignmentInfo>(carda);
                  card.Href = String.Format("/api/f/{0}/people/{1}/cards/{2}", folderId, person.Id, cardCreateId);
                  card.Key = cardCreateId.ToString();
                  // This fixed string serves as both the event's actor id and its ClientDeviceId.
                  var actId = "OrigoCallbackController";
                  await EventMessageController.PublishEventAsync(
                    _mapper,
                    _rootRepository,
                    _messageService,
                    person.InFolderId.ToString(),
                    "KeepApi",
                    new Moniker { Namespace = "KeepApiEvents", Nickname = "ObjectMod" },
                    DateTime.UtcNow,
                    actId,
                    new ObjectModEventData {
                      ClientDeviceId = actId,
                      CommonName = $"{person.CommonName} card {card.DisplayCardNumber}",
                      Action = "POST",
                      Href = $"/api/f/{folderId}/people/{person.Id}/cards",
                      Key = card.Key,
                      Types = new[] { "CardAssignment", "Person" },
                      User = new ObjectLinkItem {
                        CommonName = _rootRepository.CurrentUser.CommonName,
                        LinkedObjectKey = _rootRepository.CurrentUser.Id.ToString(),
                        Relation = "User",
                      },
                      AfterData = card,
                    }.ToBsonDocument(),
                    true,
                    false,
                    person.AsObjectLink("Person"),
                    _rootRepository.CurrentUser.AsObjectLink("User")
                  );
                  // Returns 201 linking to the getCardAssignment route with the mapped card as
                  // body; the CallbackReceived event below is not published on this path.
                  return CreatedAtRoute("getCardAssignment", new { folderId, personId = person.Id, cardId = cardCreateId }, card);
                }
                else
                  Serilog.Log.Error("Unable to parse cached Origo Card Number as a long");
              }
              else
                Serilog.Log.Error("Unable to get credential mapping for the incoming callback");
            }
          }
          else
            Serilog.Log.Error("{module} failed to update status. {reason}", this.GetType().Name, failedReason);
        }
      }
      catch (Exception e) {
        return
          this.StatusCodeWithContent(
              HttpStatusCode.BadRequest,
              new ErrorResponse {
                Error = e.GetType().Name,
                Message = e.Message
              }
            );
      }
      // A publishing failure is only logged, so the callback is still answered with 200.
      try {
        // Published under the current instance's id rather than the route folder.
        await EventMessageController.PublishEventAsync(
          _mapper,
          _rootRepository,
          _messageService,
          _rootRepository.CurrentInstance.Id.ToString(),
          "Lanmerel.Keep.Origo",
          new Moniker {
            Namespace = "Lanmerel.Keep.Origo",
            Nickname = "CallbackReceived",
          },
          DateTime.UtcNow,
          null,
          new { CallbackBody = data, }.ToBsonDocument(),
          true,
          false);
      }
      catch (Exception e) {
        Serilog.Log.Error(e, "{module} Failed calling EventPublisher.PublishEventAsync", nameof(OrigoCallbackController));
      }
      return Ok();
    }

  }
}
