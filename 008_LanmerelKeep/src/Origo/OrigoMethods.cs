/*
 * Wraps a remote identity endpoint and a mobile-access management API behind IOrigo, and turns
 * each HTTP exchange into a (success, value, ErrorResponse) tuple instead of letting exceptions
 * escape. Callers first get a bearer token from GetAccessTokenAsync, which caches it per instance
 * scope through IRepository. They then pass that token to the user, invitation, credential and
 * callback methods. Those methods share only the three values read in the constructor and the
 * fixed version header. Several of them write the ids returned by the API back into the repository
 * so later calls can find them, and HTTP error bodies are turned into readable text by
 * GetOrigioErrorFromResponse.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Flurl;
using Flurl.Http;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using Serilog;
using JsonConfig;
using Lanmerel.Keep.DomainModel;
using Lanmerel.Keep.WebApi;
using MongoDB.Bson;

namespace Lanmerel.Keep.Origo
{
    /// <summary>
    /// Holds no mutable state: every call builds its request from its arguments plus the configured
    /// application id and base URIs, so one instance can serve several customers and instance
    /// scopes.
    /// </summary>
    public class OrigoMethods :IOrigo
    {
        /// <summary>
        /// Sent as the "version" header on every management API call; the token and userinfo calls
        /// on _origoIdp_Uri are made without it.
        /// </summary>
        private const string _origoApp_Version = "2.3";
        /// <summary>
        /// Sent as the ApplicationId header, together with the version and Accept headers, on every
        /// management call and on the URLs taken from meta.location.
        /// </summary>
        private readonly string _origoAppId;
        /// <summary>
        /// Base of the identity endpoints: authn/userinfo is used to test a stored token and
        /// authn/token to obtain a new one.
        /// </summary>
        private readonly string _origoIdp_Uri;
        /// <summary>
        /// Base of all management calls; each request appends the customer id as the first path
        /// segment.
        /// </summary>
        private readonly string _origoMa_Uri;
        
        /// <summary>
        /// Copies the configuration values once, so later changes to Config.Global are not seen by
        /// an instance that already exists.
        /// </summary>
        public OrigoMethods()
        {
            _origoAppId = Config.Global.OrigoAppId;
            _origoIdp_Uri = Config.Global.OrigoIdPUri;
            _origoMa_Uri = Config.Global.OrigoMaUri;
        }

        /// <summary>
        ///  Returns the current token if it is still valid, otherwise requests a new one
        /// </summary>
        public async Task<(bool success, string access_token, ErrorResponse err)> GetAccessTokenAsync(IRepository repository, DomainModel.OrigoCustomerConfiguration settings, ObjectId instanceScopeId, bool verify = false)
        {
            // With verify set, the cached token is ignored and a fresh one is always requested;
            // otherwise the stored token for this instance scope is tried first.
            if (!verify)
            {
                var current = await repository.GetOrigoAccessTokenAsync(instanceScopeId);

                // An empty or missing stored token skips the probe and goes straight to requesting
                // a new token.
                if (!string.IsNullOrEmpty(current))
                {
                    try
                    {
                        // Probes the stored token against the userinfo endpoint and discards the
                        // body; a successful answer is enough to prove the token still works. Only
                        // FlurlHttpException is caught around this probe.
                        await _origoIdp_Uri
                            .AppendPathSegment("authn")
                            .AppendPathSegment("userinfo")
                            .WithOAuthBearerToken(current)
                            .GetStringAsync();

                        // The cached token is returned as is, and the repository is not written.
                        return (true, current, null);
                    }
                    catch( FlurlHttpException ex )
                    {
                        // if the token was unauthroized, it was bad in the system so we need a new one
                        if( ex.Call.HttpStatus == System.Net.HttpStatusCode.Unauthorized )
                        {
                            // go and create a new one.
                        }
                        else 
                        {
                            // Any HTTP failure other than 401 ends the method here instead of
                            // requesting a new token; Error carries the status code name.
                            return( false, null, new ErrorResponse(){ Error = ex.Call.HttpStatus.ToString(), Message=ex.Message } );
                        }
                    }
                }
            }

            // call the server for a new one!
            try
            {
                // PostUrlEncodedAsync sends these three properties as form fields, built from the
                // customer settings.
                var origoAuth = new
                {
                    client_id = settings.ClientId,
                    client_secret = settings.ClientSecret,
                    grant_type = settings.GrantType
                };

                var response = await _origoIdp_Uri
                    .AppendPathSegment("authn")
                    .AppendPathSegment("token")
                    .PostUrlEncodedAsync(origoAuth)
                    .ReceiveJson<JObject>();

                var token_type = response["token_type"].Value<string>();
                var access_token = response["access_token"].Value<string>();

                // Stored before returning so that the next call without verify finds it; this
                // overwrites whatever token the scope held before.
                await repository.SetOrigoAccessTokenAsync(instanceScopeId, access_token);

                return (true, access_token, null);
            } 
            catch (FlurlHttpException ex1)
            {
                // A 401 from the token endpoint means the client credentials were rejected, so the
                // body is read as an error/error_description pair to show the reason.
                if ( ex1.Call.HttpStatus == System.Net.HttpStatusCode.Unauthorized)
                {
                    var content = await ex1.Call.Response.Content.ReadAsStringAsync();
                    // The anonymous object only supplies the shape; fields missing from the body
                    // stay null and print as empty text in the message.
                    var error= JsonConvert.DeserializeAnonymousType(content, new { error = "", error_description = "" });
                    return ( false, null, 
                        new ErrorResponse { 
                            Error = "OrigoConfiguration", 
                            Message = $"Failed to authenticate with HID.  Response: {error.error_description} ({error.error})"
                        });
                }
                else
                {
                    // Other statuses include the raw response body, or empty text when no body is
                    // available.
                    return ( false, null, new ErrorResponse(){ 
                        Error = "OrigoConfiguration", 
                        Message = $"Failed to authenticate with HID. Status {ex1.Call.HttpStatus} Response: { await ex1.GetResponseStringAsync() ?? string.Empty}"
                        });
                }
            }
            catch(Exception ex2)
            {
                // Non-HTTP failures, such as the repository throwing while it stores the token,
                // are reported as GeneralException.
                return (false, null, new ErrorResponse() { Error = "GeneralException", Message = $"Failed to authenticate with HID. Status {ex2.Message}" });
            }
        }
        
        /// <summary>
        /// Gets the Origo customer for the configured customer id
        /// </summary>
        public async Task<(bool success, Customer customer, ErrorResponse err)> GetCustomerAsync( DomainModel.OrigoCustomerConfiguration settings, string access_token )
        {
            // GET on the customer resource, with the JSON body mapped directly onto Customer.
            try
            {
                var response =  await this._origoMa_Uri
                    .AppendPathSegment(settings.CustomerId)
                    .WithOAuthBearerToken(access_token)
                    .WithHeader("Accept", "application/vnd.assaabloy.ma.credential-management-2.2+json")
                    .WithHeader("version", Origo.OrigoMethods._origoApp_Version)
                    .WithHeader("ApplicationId", _origoAppId)
                    .GetJsonAsync<Customer>();

                return (true, response, null);
            }
            catch( FlurlHttpException e)
            {
                // Only the status is reported here; unlike the other management calls, this method
                // does not parse the response body.
                return (false, null, new ErrorResponse{ Error = "OrigoConfiguration", Message = $"Failed to get Origo customer. Status={e.Call.HttpStatus}" });
            }
            catch(Exception e2)
            {
                return (false, null, new ErrorResponse { Error = "InternalKeepError", Message = $"Failed to get Origo Customer. {e2.Message}" });
            }
        }

        /// <summary>
        /// Creates a remote user for person with an invitation and a credential of the default part
        /// number, then records the returned user, invitation and credential in the repository.
        /// activeOn and expiresOn are not sent to the API; they are attached only to the stored
        /// credential mappings.
        /// </summary>
        public async Task<(bool success, JObject response, ErrorResponse err)> CreateOrigoUserAsync( DomainModel.OrigoCustomerConfiguration settings, IRepository repository, string access_token, Person person, DateTime activeOn, DateTime expiresOn)
        {
            try
            {
                // externalId carries the person's id, which GetOrigoUserForPersonAsync later
                // searches on. Only EmailAddress entries become emails, so a person with none
                // sends an empty array.
                var newUser = new OrigoNewUserRequest
                {
                    externalId = person.Id.ToString(),
                    name = new OrigoRequestName { familyName = person.Surname, givenName = person.GivenName },
                    emails = person.Addresses.OfType<EmailAddress>().Select(x => new OrigoEmail() { value = x.MailTo }).ToArray(),
                    Action = new OrigoUserAction
                    {
                        createInvitationCode = "Y",
                        sendInvitationEmail = "Y",
                        assignCredential = "Y",
                        partNumber = settings.DefaultPartNumber,
                        credential = "",
                    },
                    meta = new OrigoMeta { resourceType = "PACSUser" }
                };

                // POST to {customer}/users. A non-success status throws FlurlHttpException, so
                // nothing is saved to the repository.
                var response = await this._origoMa_Uri
                    .AppendPathSegment(settings.CustomerId)
                    .AppendPathSegment("users")
                    .WithOAuthBearerToken(access_token)
                    .WithHeader("Accept", "application/vnd.assaabloy.ma.credential-management-2.2+json")
                    .WithHeader("version", Origo.OrigoMethods._origoApp_Version)
                    .WithHeader("ApplicationId", _origoAppId)
                    .PostJsonAsync( newUser)
                    .ReceiveJson<JObject>();
                
                // save the user id mapping
                var origoUser = response.ToObject<OrigoUser>();

                // From here on the remote user already exists; if a repository write throws, the
                // method returns InternalKeepError although the account was created remotely.
                await repository.AddOrigoMappingAsync( person, origoUser );

                // The invitation list sits under a schema-named key. The ?. operator turns a
                // missing key into null, so the else branch logs instead of throwing. Select is
                // lazy, so each invitation is deserialized only when the loop reaches it.
                var invitations = response["urn:hid:scim:api:ma:2.2:UserInvitation"]?.Value<JArray>().Select( x => x.ToObject<OrigoUserInvitation>());
                if (invitations != null)
                {
                    foreach( var invitation in invitations )
                        await repository.AddOrigoMappingAsync(person, invitation);
                }
                else Log.Error("{module} missing invitation response", GetType().Name);

                // Credentials are read the same way as invitations: a missing key gives null and a
                // logged error rather than an exception.
                var creds = response["urn:hid:scim:api:ma:2.2:Credential"]?.Value<JArray>().Select( x => x.ToObject<OrigoCredential>());
                if( creds != null)
                {
                    foreach( var cred in creds)
                    {
                        // The caller's dates replace whatever deserialization produced, so each
                        // stored credential mapping records the requested validity window.
                        cred.activeOn = activeOn;
                        cred.expiresOn = expiresOn;
                        await repository.AddOrigoMappingAsync( person, cred);
                    }
                }
                else Log.Error("{module} missing credentials in reponse", GetType().Name);

                // Missing invitations or credentials are only logged; the call still reports
                // success and returns the full response.
                Log.Information("{module} Received response {response}", GetType().Name, response.ToString());

                return (true, response, null);
            }
            catch( FlurlHttpException e)
            {
                // The body is parsed as a SCIM error, and an empty body yields the "Unable to
                // parse" text.
                var responseBody = await e.GetResponseStringAsync() ?? string.Empty;
                var err = GetOrigioErrorFromResponse(responseBody);

                return (false, null, new ErrorResponse{ Error = "OrigoOperation", Message = $"Failed to add new Origo User {err}" });
            }
            catch( Exception e2 )
            {
                return (false, null, new ErrorResponse { Error = "InternalKeepError", Message = $"Failed to add new Origo User. {e2.Message}" });
            }
        }

        /// <summary>
        /// Issues a new invitation and credential for an existing remote user identified by userId,
        /// without creating a user. The response is handled as in CreateOrigoUserAsync, except that
        /// no user mapping is added.
        /// </summary>
        public async Task<(bool success, JObject response, ErrorResponse err)> SendInviteToUserAsync(DomainModel.OrigoCustomerConfiguration settings, IRepository repository, string access_token, Person person, long userId, DateTime activeOn, DateTime expiresOn)
        {
            try
            {
                var newInvite = new OrigoNewInvitationRequest
                {
                    Action = new OrigoUserAction
                    {
                        createInvitationCode = "Y",
                        sendInvitationEmail = "Y",
                        assignCredential = "Y",
                        partNumber = settings.DefaultPartNumber,
                        credential = "",
                    },
                    meta = new OrigoMeta { resourceType = "PACSUser" }
                };

                // POST to {customer}/users/{userId}/invitation, with the same action flags as user
                // creation: an invitation code, an invitation email and an assigned credential.
                var response = await this._origoMa_Uri
                    .AppendPathSegment(settings.CustomerId)
                    .AppendPathSegment("users")
                    .AppendPathSegment(userId)
                    .AppendPathSegment("invitation")
                    .WithOAuthBearerToken(access_token)
                    .WithHeader("Accept", "application/vnd.assaabloy.ma.credential-management-2.2+json")
                    .WithHeader("version", Origo.OrigoMethods._origoApp_Version)
                    .WithHeader("ApplicationId", _origoAppId)
                    .PostJsonAsync(newInvite)
                    .ReceiveJson<JObject>();
                
                // save the invitation and credential mappings
                var invitations = response["urn:hid:scim:api:ma:2.2:UserInvitation"]?.Value<JArray>().Select(x => x.ToObject<OrigoUserInvitation>());
                // A missing invitation key is only logged, and the method still goes on to store
                // the credentials.
                if (invitations != null)
                {
                    foreach (var invitation in invitations)
                        await repository.AddOrigoMappingAsync(person, invitation);
                }
                else Log.Error("{module} missing invitation response", GetType().Name);

                var creds = response["urn:hid:scim:api:ma:2.2:Credential"]?.Value<JArray>().Select(x => x.ToObject<OrigoCredential>());
                if (creds != null)
                {
                    foreach (var cred in creds)
                    {
                        // The stored credential gets the caller's validity window, exactly as in
                        // CreateOrigoUserAsync.
                        cred.activeOn = activeOn;
                        cred.expiresOn = expiresOn;
                        await repository.AddOrigoMappingAsync(person, cred);
                    }
                }
                else Log.Error("{module} missing credentials in reponse", GetType().Name);

                Log.Information("{module} Received response {response}", GetType().Name, response.ToString());

                return (true, response, null);
            }
            catch (FlurlHttpException e)
            {
                var responseBody = await e.GetResponseStringAsync() ?? string.Empty;
                var err = GetOrigioErrorFromResponse(responseBody);

                return (false, null, new ErrorResponse { Error = "OrigoOperation", Message = $"Failed to send invite {err}" });
            }
            catch (Exception e2)
            {
                // Unlike the HTTP branch, an unexpected failure is also logged together with the
                // exception.
                Log.Error(e2, "{module} Failed to send invite", GetType().Name );
                return (false, null, new ErrorResponse { Error = "InternalKeepError", Message = $"Failed to send invite. {e2.Message}" });
            }
        }

        /// <summary>
        /// Finds the single active remote user whose externalId equals person.Id, then fetches that
        /// user's full record from the location the search returns.
        /// </summary>
        public async Task<(bool success, JObject response, ErrorResponse err)> GetOrigoUserForPersonAsync(DomainModel.OrigoCustomerConfiguration settings, string access_token, Person person)
        {
            try
            {
                // For example, an id that prints as abc gives the filter status eq "ACTIVE" and
                // externalId eq "abc", so users in any other status are not matched.
                var request = new OrigoSearchRequest
                {
                    filter = $"status eq \"ACTIVE\" and externalId eq \"{person.Id.ToString()}\""
                };

                var response = await this._origoMa_Uri
                    .AppendPathSegment(settings.CustomerId)
                    .AppendPathSegment("users")
                    .AppendPathSegment(".search")
                    .WithOAuthBearerToken(access_token)
                    .WithHeader("Accept", "application/vnd.assaabloy.ma.credential-management-2.2+json")
                    .WithHeader("version", Origo.OrigoMethods._origoApp_Version)
                    .WithHeader("ApplicationId", _origoAppId)
                    .PostJsonAsync(request)
                    .ReceiveJson<JObject>();

                // A response without a Resources entry leaves the indexer null, and the call then
                // throws into the general catch.
                var existingUsers = response["Resources"].ToObject<JArray>();

                // we queried for an exact match so if the length is 0 then no user exists
                if (existingUsers.Count == 0)
                {
                    return (false, null, new ErrorResponse { Error="ObjectNotFound", Message = $"Unable to find Origo user for person {person.Id}" });
                }

                // More than one active match is treated as an error rather than picking one of
                // them.
                if( existingUsers.Count>1)
                {
                    return (false, null, new ErrorResponse { Error="DuplicateObject", Message = $"Multiple Origo users found for person {person.Id}" });
                }


                // meta.location is used as a complete URL rather than being built from
                // _origoMa_Uri, and the same three headers and bearer token are sent with it.
                var user = await existingUsers[0].SelectToken("meta.location").Value<string>()
                    .WithOAuthBearerToken(access_token)
                    .WithHeader("Accept", "application/vnd.assaabloy.ma.credential-management-2.2+json")
                    .WithHeader("version", Origo.OrigoMethods._origoApp_Version)
                    .WithHeader("ApplicationId", _origoAppId)
                    .GetJsonAsync<JObject>();

                return (true, user, null);
            }
            catch(FlurlHttpException e)
            {
                var responseBody = await e.GetResponseStringAsync() ?? string.Empty;
                var err = GetOrigioErrorFromResponse(responseBody);

                return (false, null, new ErrorResponse { Error = "OrigoOperation", Message = $"Failed to search for user {err}" });

            }
            catch (Exception e2)
            {
                Log.Error(e2, "{module} Failed to get Origo User for person {personId} invite", GetType().Name, person.Id.ToString());
                return (false, null, new ErrorResponse { Error = "InternalKeepError", Message = $"Failed to search for user. {e2.Message}" });
            }

        }

        /// <summary>
        /// Points the remote callback at this service for the given instance scope. Whether the
        /// repository has a stored registration location for the customer decides between an update
        /// (PUT) and a new registration (POST).
        /// </summary>
        public async Task< (bool success, ErrorResponse err)> RegisterForCallbacksAsync(DomainModel.OrigoCustomerConfiguration settings, IRepository repo, string access_token, string keepBaseAddress, ObjectId instanceScopeId)
        {
            // A base address B gives B/api/f/{instanceScopeId}/origocallback. This is built before
            // the try, so an exception here reaches the caller instead of becoming an
            // ErrorResponse.
            var callbackurl = keepBaseAddress
                .AppendPathSegment("api")
                .AppendPathSegment("f")
                .AppendPathSegment(instanceScopeId)
                .AppendPathSegment("origocallback")
                .ToString();

            var request = new OrigoCallbackRegistrationRequest
            {
                CallbackRegistration = new OrigoCallbackRegistration()
                {
                    callbackUrl = callbackurl
                }
            };

            Log.Information( "{module} Registering for callback {customerId} baseAddress {keepBaseAddress} App_Version {app_version} AppID {app_id} {@request}",
                GetType().Name, settings.CustomerId, keepBaseAddress, _origoApp_Version, _origoAppId, request);

            try
            {
                // The lookup's message is discarded: any unsuccessful lookup is treated as "not
                // registered yet" and leads to a new registration.
                var (success, location, _) = await repo.GetOrigoCallbackRegistrationLocation(settings.CustomerId);
                // The update path stores nothing, because the existing location stays the same;
                // the PUT response is received but not used.
                if (success)
                {
                    // already there - lets just update
                    var response = await location
                        .WithOAuthBearerToken(access_token)
                        .WithHeader("Accept", "application/vnd.assaabloy.ma.credential-management-2.2+json")
                        .WithHeader("version", Origo.OrigoMethods._origoApp_Version)
                        .WithHeader("ApplicationId", _origoAppId)
                        .PutJsonAsync(request)
                        .ReceiveJson<JObject>();
                }
                else
                {
                    // A new registration is a POST to {customer}/callback-registration.
                    var baseAddress = this._origoMa_Uri
                        .AppendPathSegment(settings.CustomerId)
                        .AppendPathSegment("callback-registration");

                    var response = await baseAddress
                        .WithOAuthBearerToken(access_token)
                        .WithHeader("Accept", "application/vnd.assaabloy.ma.credential-management-2.2+json")
                        .WithHeader("version", Origo.OrigoMethods._origoApp_Version)
                        .WithHeader("ApplicationId", _origoAppId)
                        .PostJsonAsync(request)
                        .ReceiveJson<JObject>();

                    Log.Information("{module} Callback registration response {response}", GetType().Name, response.ToString());

                    // save the location in the record.
                    var callbackPath = response["meta"]["location"].Value<string>();

                    // Saving the location lets later calls take the PUT branch and lets
                    // UnregisterForCallbackAsync find the resource. If meta or location is missing
                    // from the response, the indexer chain throws into the general catch after the
                    // remote registration was already made.
                    await repo.AddOrigoCallbackRegistrationMapping(settings.CustomerId, callbackPath);
                    Log.Information("{module} Callback registration location is {location}", GetType().Name, callbackPath);

                }

                // Both branches end here. Success means the remote call worked, and in the create
                // branch also that the location was stored.
                return (true, null);
            }
            catch (FlurlHttpException e)
            {
                var responseBody = await e.GetResponseStringAsync() ?? string.Empty;
                var err = GetOrigioErrorFromResponse(responseBody);

                return (false, new ErrorResponse { Error="OrigoOperation", Message = $"Failed to register callback. {err}" });
            }
            catch (Exception e2)
            {
                Log.Error(e2, "{module} failed to register callback", GetType().Name);
                return (false, new ErrorResponse { Error="InternalKeepError", Message = $"Failed to register callback. {e2.Message}"});
            }
        }

        /// <summary>
        /// Deletes one credential on the remote side by its numeric id. The repository is not
        /// touched, so any stored mapping for that credential remains.
        /// </summary>
        public async Task<(bool success, ErrorResponse err)> RevokeCredentialAsync(DomainModel.OrigoCustomerConfiguration settings, string access_token, long origoCredentialId)
        {
            try
            {
                await _origoMa_Uri
                    .AppendPathSegment(settings.CustomerId)
                    .AppendPathSegment("credential")
                    .AppendPathSegment(origoCredentialId)
                    .WithOAuthBearerToken(access_token)
                    .WithHeader("Accept", "application/vnd.assaabloy.ma.credential-management-2.2+json")
                    .WithHeader("version", Origo.OrigoMethods._origoApp_Version)
                    .WithHeader("ApplicationId", _origoAppId)
                    .DeleteAsync();


                return (true, null);

            }
            catch (FlurlHttpException e)
            {
                var responseBody = await e.GetResponseStringAsync() ?? string.Empty;
                var err = GetOrigioErrorFromResponse(responseBody);

                return (false, new ErrorResponse { Error = "OrigoOperation", Message = $"Failed to revoke mobile credential {err}" });
            }
            catch (Exception e2)
            {
                Log.Error(e2, "{module} Failed to revoke Credentials for OrigoCredentialId {origoCredentialId}", GetType().Name, origoCredentialId);
                return (false, new ErrorResponse { Error = "InternalKeepError", Message = $"Failed to revoke mobile credential. {e2.Message}" });
            }

        }

        /// <summary>
        /// Deletes the remote user by id. As with credential revocation, repository mappings are
        /// left to the caller.
        /// </summary>
        public async Task<(bool success, ErrorResponse err)> RemoveUserAsync(DomainModel.OrigoCustomerConfiguration settings, string access_token, long userId)
        {
            try
            {
                await _origoMa_Uri
                    .AppendPathSegment(settings.CustomerId)
                    .AppendPathSegment("users")
                    .AppendPathSegment(userId)
                    .WithOAuthBearerToken(access_token)
                    .WithHeader("Accept", "application/vnd.assaabloy.ma.credential-management-2.2+json")
                    .WithHeader("version", Origo.OrigoMethods._origoApp_Version)
                    .WithHeader("ApplicationId", _origoAppId)
                    .DeleteAsync();


                return (true, null);

            }
            catch (FlurlHttpException e)
            {
                var responseBody = await e.GetResponseStringAsync() ?? string.Empty;
                var err = GetOrigioErrorFromResponse(responseBody);

                return (false, new ErrorResponse { Error = "OrigoOperation", Message = $"Failed to remove Mobile user {err}" });
            }
            catch (Exception e2)
            {
                Log.Error(e2, "{module} Failed to remove User for OrigoUserId {origoCredentialId}", GetType().Name, userId);
                return (false, new ErrorResponse { Error = "InternalKeepError", Message = $"Failed to remove Mobile user. {e2.Message}" });
            }

        }

        /// <summary>
        /// Removes the callback registration whose location the repository holds for the customer,
        /// then drops the stored mapping.
        /// </summary>
        public async Task<(bool success, ErrorResponse err)> UnregisterForCallbackAsync(DomainModel.OrigoCustomerConfiguration settings, IRepository repo, string access_token)
        {
            try
            {
                var (success, location, missingError) = await repo.GetOrigoCallbackRegistrationLocation(settings.CustomerId);
                if (success)
                {
                    // The registration is deleted remotely first, and the mapping is removed only
                    // after the DELETE succeeds, so a failed call keeps the location for a retry.
                    await location
                        .WithOAuthBearerToken(access_token)
                        .WithHeader("Accept", "application/vnd.assaabloy.ma.credential-management-2.2+json")
                        .WithHeader("version", Origo.OrigoMethods._origoApp_Version)
                        .WithHeader("ApplicationId", _origoAppId)
                        .DeleteAsync();

                    await repo.RemoveOrigoCallbackRegistrationMapping(settings.CustomerId);

                    return (true, null);
                }
                else
                {
                    Log.Error("{module} Failed to find Origo Callback registration", GetType().Name);
                    // When no location is stored, no request is made and the repository's own
                    // message becomes the error text.
                    return (false, new ErrorResponse { Error="OrigoOperation", Message =missingError  } );
                }
            }
            catch (FlurlHttpException e)
            {
                var responseBody = await e.GetResponseStringAsync() ?? string.Empty;
                var err = GetOrigioErrorFromResponse(responseBody);

                return (false, new ErrorResponse { Error = "OrigoOperation", Message = $"Failed to unregister callback {err}" });
            }
            catch (Exception e2)
            {
                Log.Error(e2, "{module} failed to register callback", GetType().Name);
                return (false, new ErrorResponse { Error = "InternalKeepError", Message = $"Failed to register callback. {e2.Message}" });
            }
        }
        
        /// <summary>
        /// Formats a SCIM-style error body. For example, {"scimType":"invalidValue","detail":"bad
        /// id","status":400} yields Error: invalidValue bad id (400), and absent fields print as
        /// blanks.
        /// </summary>
        private string GetOrigioErrorFromResponse(string responseBody)
        {
            try
            {
                var response = JObject.Parse(responseBody);

                var scimType = response["scimType"]?.Value<string>();
                var detail = response["detail"]?.Value<string>();
                var status = response["status"]?.Value<int>();

                return $"Error: {scimType} {detail} ({status})";
            }
            catch
            {
                // Bodies that are not a JSON object, including empty text and JSON arrays, make
                // JObject.Parse throw, so the raw body is quoted instead.
                return $"Unable to parse {responseBody}";
            }
        }

    }

}
