/*
 * Serves two person-scoped Origo endpoints: issuing a credential and looking up the person's Origo
 * user. Both load the person and the instance named by its InstanceScopeId, require the ORIGO
 * license check to pass, read that instance's Origo customer configuration and get an access token
 * through IOrigo before calling Origo. Issuing has two outcomes: when the repository has no Origo
 * user id for the person it creates the user and returns 200 without sending an invite in that
 * request; when an id is found it sends the invite. Failures come back as 400 or 409 responses
 * with an error body instead of exceptions. Reads go through the base class's scoped Repository,
 * while events are published with the root repository.
 */
using AutoMapper;
using Lanmerel.Keep.DomainModel;
using Lanmerel.Keep.Origo;
using Lanmerel.Keep.WebApi.Model;
using MongoDB.Bson;
using Newtonsoft.Json.Linq;
using Serilog;
using System;
using System.Net;
using System.Threading.Tasks;
using System.Web.Http;

namespace Lanmerel.Keep.WebApi.Controllers {
  [RoutePrefix("api/f/{folderId}/people/{personId}/origo")]
  public class OrigoPeopleController : RepositoryController {
    /// <summary>
    /// Carries out every call to Origo here (token, create user, invite, lookup); the controller
    /// only sequences them and shapes the responses.
    /// </summary>
    private readonly IOrigo _origoMethods;
    /// <summary>
    /// Used only as the repository handed to EventMessageController.PublishEventAsync; per-request
    /// reads use this.Repository instead.
    /// </summary>
    private IRepository _rootRepo;

    public OrigoPeopleController(
        IRepositoryFactory factory,
        IMapper mapper,
        ISendMessage messageService,
        IOrigo origoMethods,
        IRootRepository rootRepository
        ) : base(factory, mapper, messageService) {
      _origoMethods = origoMethods;
      _rootRepo = rootRepository.RootRepo;
    }

    /// <summary>
    /// POST api/f/{folderId}/people/{personId}/origo/issue with a JSON body carrying activeOn and
    /// expiresOn.
    /// </summary>
    [Route("issue")]
    [HttpPost]
    public async Task<IHttpActionResult> IssueCredentialAsync(
          string folderId,
          string personId,
          //:: note that this is technically in the body of the request, but we an access it with the FromBody binding
          [FromBody]JObject meta) {
      try {
        // A missing activeOn gives null and the 400 MissingActiveOn at the end; a value that
        // cannot convert to DateTime throws and reaches the general catch as 400.
        DateTime? activeOn = meta["activeOn"]?.Value<DateTime>();

        if (activeOn.HasValue) {
          // expiresOn is read only once activeOn is present; a missing one gives the 400
          // MissingExpiresOn.
          DateTime? expiresOn = meta["expiresOn"]?.Value<DateTime>();
          if (expiresOn.HasValue) {
            Log.Debug("{module} Request body valid {activeOn} to {expiresOn}", "IssueCredential", activeOn.Value, expiresOn.Value);
            var repo = await this.Repository;
            var person = await repo.SingleByIdAsync<Person>(personId.AsObjectId(), "Read");
            // The instance comes from the person's InstanceScopeId, so the license and
            // configuration checked are those of the person's instance, not derived from the route
            // folder.
            var instanceScope = await repo.SingleByIdAsync<Instance>(person.InstanceScopeId, "OrigoAdmin");
            var system = "ORIGO";
            // The predicate passes only when the current limit is exactly 1, so 0 or 2 both fail
            // and return 409 LicenseLimitViolation.
            var limitCheck = await repo.VerifyInstanceLicense(
              instanceScope.Id.ToString(),
              system,
              (currentLimit) => currentLimit == 1
            );

            if (!limitCheck) {
              return
                this.StatusCodeWithContent(
                    HttpStatusCode.Conflict,
                    new {
                      Error = "LicenseLimitViolation",
                      Message = "Unable to send Invite to person because the instance is not licensed for Origo Integration"
                    }
                  );
            }
            Log.Debug("{module} found person {commonName} ({id}) and valid permissions and license",
              "IssueCredential",
              person.CommonName,
              person.Id.ToString()
            );
            // A null result returns 409 MissingConfig; a Setting of any other type returns 409
            // InternalKeepError.
            var settingMoniker = await repo.GetOrigoConfigurationAsync(instanceScope.Id);

            if (settingMoniker != null) {
              if (settingMoniker.Setting is DomainModel.OrigoCustomerConfiguration settings) {
                // This inner catch turns any exception from the token, user or invite steps into
                // 400 with the exception's type name, including a KeepException, which therefore
                // never reaches the outer KeepException handler from here.
                try {
                  // On failure the method falls through to the 400 below carrying
                  // failedGetAccessToken as the body.
                  var (tokenSuccess, access_token, failedGetAccessToken) = await _origoMethods.GetAccessTokenAsync(repo, settings, instanceScope.Id);
                  if (tokenSuccess) {
                    // find user based on what the map says
                    // this struture is the mapping from person uuid with to Origo ID
                    var (userSuccess, userId, failedReason) = await repo.GetOrigoUserIdForPersonAsync(person);
                    // No stored Origo user id leads to creating the Origo user with the requested
                    // dates; this request then ends with 200 and no invite is sent.
                    if (!userSuccess) {
                      var (success, response, error) = await _origoMethods.CreateOrigoUserAsync(settings, repo, access_token, person, activeOn.Value, expiresOn.Value);
                      if (!success)
                        return
                          this.StatusCodeWithContent(
                                  HttpStatusCode.BadRequest,
                                  error
                            );
                      userId = response["id"].Value<long>();

                      try {
                        // Records the raw Origo response as a CommandSent event in the route
                        // folder, linked to the person; a publishing failure is only logged and
                        // does not change the 200.
                        await EventMessageController.PublishEventAsync(
                          this.Mapper,
                          _rootRepo,
                          this.MessageService,
                          folderId,
                          "Lanmerel.Keep.Origo",
                          new Moniker {
                            Namespace = "Lanmerel.Keep.Origo",
                            Nickname = "CommandSent",
                          },
                          DateTime.UtcNow,
                          null,
                          new { CommandName = "CreateUser", CommandBody = response.ToString(), }.ToBsonDocument(),
                          true, false,
                          person.AsObjectLink("Person")
                        );
                      }
                      catch (Exception e) {
                        Log.Error(e, "{module} Failed in calling EventPublisher.PublishEventAsync", nameof(OrigoPeopleController));
                      }

                      return Ok();
                    }
                    // Not returning that since we don't need the invitation data anymore
                    var (issueSuccess, issueCred, issueError) = await _origoMethods.SendInviteToUserAsync(settings, repo, access_token, person, userId, activeOn.Value, expiresOn.Value);
                    {
                      // After a successful invite the same kind of CommandSent event is published
                      // with CommandName IssueCredential; an unsuccessful invite returns 400 with
                      // issueError as the body.
                      if (issueSuccess) {
                        try {
                          await EventMessageController.PublishEventAsync(
                            this.Mapper,
                            _rootRepo,
                            this.MessageService,
                            folderId,
                            "Lanmerel.Keep.Origo",
                            new Moniker {
                              Namespace = "Lanmerel.Keep.Origo",
                              Nickname = "CommandSent",
                            },
                            DateTime.UtcNow,
                            null,
                            new { CommandName = "IssueCredential", CommandBody = issueCred.ToString(), }.ToBsonDocument(),
                            true, false,
                            person.AsObjectLink("Person")
                          );

                        }
                        catch (Exception e) {
                          Log.Error(e, "{module} Failed in calling EventPublisher.PublishEventAsync", nameof(OrigoPeopleController));
                        }
                        return Ok();
                      }

                      return
                          this.StatusCodeWithContent(
                                HttpStatusCode.BadRequest,
                                issueError
                          );
                    }

                  }

                  return
                      this.StatusCodeWithContent(
                            HttpStatusCode.BadRequest,
                            failedGetAccessToken
                      );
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

              }
              // Reached when a configuration exists but its Setting is not an
              // OrigoCustomerConfiguration.
              return
                  this.StatusCodeWithContent(
                        HttpStatusCode.Conflict,
                        new ErrorResponse {
                          Error = "InternalKeepError",
                          Message = "OrigoCustomerConfiguration is not the correct data type"
                        }
                  );
            }
            return
                  this.StatusCodeWithContent(
                        HttpStatusCode.Conflict,
                        new ErrorResponse {
                          Error = "MissingConfig",
                          Message = "Missing the ORIGO Configuration"
                        }
                  );
          }

          return
                this.StatusCodeWithContent(
                      HttpStatusCode.BadRequest,
                      new ErrorResponse {
                        Error = "MissingExpiresOn",
                        Message = "Missing ExpiresOn propery for new credential"
                      }
                );
        }

        return
              this.StatusCodeWithContent(
                    HttpStatusCode.BadRequest,
                    new ErrorResponse {
                      Error = "MissingActiveOn",
                      Message = "Missing ActiveOn property for new credential"
                    }
              );
      }
      catch (KeepException keep) {
        // A KeepException raised outside the inner try maps to 400 with its Error value as the
        // error code.
        return
          this.StatusCodeWithContent(
                HttpStatusCode.BadRequest,
                new ErrorResponse {
                  Error = keep.Error.ToString(),
                  Message = keep.Message
                }
          );
      }
      catch (Exception e) {
        // Any other exception outside the inner try, such as a bad body value, returns 400 with
        // the exception's type name.
        return
          this.StatusCodeWithContent(
                HttpStatusCode.BadRequest,
                new ErrorResponse {
                  Error = e.GetType().Name,
                  Message = e.Message
                }
          );
      }
    }

    /// <summary>
    /// GET api/f/{folderId}/people/{personId}/origo/lookup runs the same person, license and
    /// configuration checks as issuing but takes no body, and answers failures after the license
    /// check with 409 rather than 400.
    /// </summary>
    [Route("lookup")]
    [HttpGet]
    public async Task<IHttpActionResult> GetPersonFromOrigoAsync(
          string folderId,
          string personId) {
      try {
        var repo = await this.Repository;
        var person = await repo.SingleByIdAsync<Person>(personId.AsObjectId(), "Read");
        var instanceScope = await repo.SingleByIdAsync<Instance>(person.InstanceScopeId, "OrigoAdmin");
        var system = "ORIGO";
        var limitCheck = await repo.VerifyInstanceLicense(
          instanceScope.Id.ToString(),
          system,
          (currentLimit) => currentLimit == 1
        );

        if (!limitCheck) {
          return
            this.StatusCodeWithContent(
                HttpStatusCode.Conflict,
                new {
                  Error = "LicenseLimitViolation",
                  Message = "Unable to search for Origo User because the instance is not licensed for Origo Integration"
                }
              );
        }

        // Same handling as in issuing: null gives 409 MissingConfig, a wrong Setting type gives
        // 409 InternalKeepError.
        var settingMoniker = await repo.GetOrigoConfigurationAsync(instanceScope.Id);

        if (settingMoniker != null) {
          if (settingMoniker.Setting is DomainModel.OrigoCustomerConfiguration settings) {
            try {
              // A failed token request returns 409 with failedGetAccessToken as the body.
              var (tokenSuccess, access_token, failedGetAccessToken) = await _origoMethods.GetAccessTokenAsync(repo, settings, instanceScope.Id);
              if (tokenSuccess) {
                try {
                  // A successful lookup returns Origo's response as the 200 body; an unsuccessful
                  // one returns 409 with the error it reported.
                  var (success, response, error) = await _origoMethods.GetOrigoUserForPersonAsync(settings, access_token, person);
                  if (success) {
                    return Ok(response);
                  }

                  return
                    this.StatusCodeWithContent(
                          HttpStatusCode.Conflict,
                          error
                      );
                }
                catch (Exception e) {

                  // This catch covers only the lookup call, while the one after it covers the
                  // token request; both give 409 GeneralException with the exception message
                  // appended.
                  return
                    this.StatusCodeWithContent(
                          HttpStatusCode.Conflict,
                          new ErrorResponse {
                            Error = "GeneralException",
                            Message = $"Unexpected error in GetPersionFromOrigo {e.Message}"
                          }
                      );
                }
              }
              return
                this.StatusCodeWithContent(
                      HttpStatusCode.Conflict,
                      failedGetAccessToken
                  );
            }
            catch (Exception e) {
              return
                  this.StatusCodeWithContent(
                        HttpStatusCode.Conflict,
                        new ErrorResponse {
                          Error = "GeneralException",
                          Message = $"Unexpected error in GetPersionFromOrigo {e.Message}"
                        }
                  );
            }
          }
          return
            this.StatusCodeWithContent(
                  HttpStatusCode.Conflict,
                  new ErrorResponse {
                    Message = "OrigoCustomerConfiguration is not the correct data type",
                    Error = "InternalKeepError",
                  }
                );
        }

        return
          this.StatusCodeWithContent(
                HttpStatusCode.Conflict,
                new ErrorResponse {
                  Error = "MissingConfig",
                  Message = "Missing the ORIGO Configuration"
                }
          );
      }
      catch (KeepException keep) {
        // Exceptions from the person, instance, license or configuration steps are caught here or
        // below and give 400, unlike the 409 used once the token step has started.
        return
          this.StatusCodeWithContent(
                HttpStatusCode.BadRequest,
                new ErrorResponse {
                  Error = keep.Error.ToString(),
                  Message = keep.Message
                }
              );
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
    }
  }
}
