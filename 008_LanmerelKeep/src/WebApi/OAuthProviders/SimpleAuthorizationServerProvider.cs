/*
 * Implements the OWIN OAuth authorization server callbacks that check the calling client, sign in
 * users with the password grant, re-issue tickets on refresh and shape the token response.
 * ValidateClientAuthentication runs first for each token request and stores the client's allowed
 * origin in the OWIN context; both grant paths later read it to set the CORS header, falling back
 * to "*" when it is missing. GrantResourceOwnerCredentials hands requests that carry a
 * service-container MAC to a separate path. Otherwise it resolves the requested instance, checks
 * its license, splits an optional domain prefix off the user name and asks the repository to
 * authenticate, publishing Login or LoginFailed events along the way. Each issued ticket records
 * the client id, user name and instance id in its properties; GrantRefreshToken compares the
 * stored client id with the refreshing client, and TokenEndpoint copies every property into the
 * token response.
 */
using AutoMapper;
using Lanmerel.Keep.DomainModel;
using Lanmerel.Keep.DomainModel.OAuth;
using Lanmerel.Keep.OAuth;
using Lanmerel.Keep.WebApi.Controllers;
using Lanmerel.Keep.WebApi.Properties;
using MongoDB.Bson;
using MongoDB.Driver;
using MongoDB.Driver.Linq;
using Owin;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;
using System.Xml.Linq;
using Amazon.SimpleNotificationService;

namespace Lanmerel.Keep.WebApi.OAuthProviders {
    public class SimpleAuthorizationServerProvider : Microsoft.Owin.Security.OAuth.OAuthAuthorizationServerProvider {
        /// <summary>
        /// Decides whether the client named in the token request may proceed. Each rejection calls
        /// SetError and returns without Validated, so the middleware refuses the request. Only
        /// NativeConfidential clients must prove a secret; other clients pass on a registered id
        /// and an active flag alone.
        /// </summary>
        public override async Task ValidateClientAuthentication(Microsoft.Owin.Security.OAuth.OAuthValidateClientAuthenticationContext context) {

            // The TryGetBasicCredentials method checks the Authorization header and 
            // uploadss the ClientId and ClientSecret if the client application is using 
            // the HTTP Basic authentication scheme.
            string clientSecret;

            if (!context.TryGetBasicCredentials(out string clientId, out clientSecret)) {

                // The TryGetFormCredentials method checks if the client credentials were posted 
                // as part of the request body overwriting the credentials that we got from the 
                // Authorization header, If no credentials were posted, or the client application 
                // is a public client, the method uploadss an empty string. The method returns false
                // if the Authorization header contains invalid value.
                context.TryGetFormCredentials(out clientId, out clientSecret);
            }

            if (context.ClientId == null) {
                // If this returns False, the ValidateClientRedirectUri will not be invoked.
                context.SetError("invalid_clientId", "ClientId should be sent.");
                return;
            }

            // A null result means no client is registered under this id.
            var client = await OAuthRepository.GetClientAsync(context.ClientId);
            if (client == null) {
                context.SetError("invalid_clientId", $"Client '{context.ClientId}' is not registered in the system.");
                return;
            }

            // The secret is compared as an exact, case-sensitive string. A blank or
            // whitespace-only secret gets its own error, so the mismatch check only ever sees a
            // non-blank value.
            if (client.ApplicationType == ApplicationTypes.NativeConfidential) {
                if (string.IsNullOrWhiteSpace(clientSecret)) {
                    context.SetError("invalid_clientId", "Client secret should be sent.");

                    return;
                }

                if (client.ClientSecret != clientSecret) {
                    context.SetError("invalid_clientId", "Client secret is invalid.");

                    return;
                }
            }

            // The active flag is checked after the secret. An inactive confidential client that
            // sends a wrong secret therefore gets the secret error, not the inactive one.
            if (!client.Active) {
                context.SetError("invalid_clientId", "Client is inactive.");

                return;
            }

            // These per-request values travel through the OWIN context. Both grant paths read
            // as:clientAllowedOrigin to set Access-Control-Allow-Origin. The lifetime is stored as
            // a string, so a reader has to parse it back.
            context.OwinContext.Set("as:clientAllowedOrigin", client.AllowedOrigin);
            context.OwinContext.Set("as:clientRefreshTokenLifeTime", client.RefreshTokenTimeToLive.ToString());

            context.Validated();
        }

        /// <summary>
        /// Logs in a service container by the MAC address posted in the form body instead of a user
        /// name and password. It is reached only from GrantResourceOwnerCredentials once a
        /// non-empty serviceContainerMac has been found, and on success it issues the same claims
        /// and ticket properties as the password path.
        /// </summary>
        private async Task GrantResourceOwnerCredentailsForServiceContainer(
            Microsoft.Owin.Security.OAuth.OAuthGrantResourceOwnerCredentialsContext context) {
            var body = await context.Request.ReadFormAsync();

            // The device id header is optional. The null-conditional yields null when the header
            // is absent, and that null is passed on to the event unchanged.
            var clientDeviceId =
                context.Request.Headers.GetValues("Keep-DeviceId")?.FirstOrDefault();

            // Indexing the form collection returns the posted values joined into one string. A
            // missing key therefore becomes null here rather than throwing.
            var mac = body.Any(x => x.Key == "serviceContainerMac") ? body["serviceContainerMac"] : null;

            // The caller gets the generic invalid_grant text, so a missing MAC cannot be told
            // apart from bad credentials. The real cause goes only to the log.
            if (String.IsNullOrEmpty(mac)) {
                Serilog.Log.Error("Service Container Login attempted but unable to find MAC address in request body");
                context.SetError("invalid_grant", "The user name or password is incorrect");
                return;
            }

            IRepository repo;
            try {
                // The repository resolves the user and instance tied to this MAC. When it throws,
                // the exception's error code and message go straight into the error description.
                repo = await Repository.GetRepositoryForServiceContainerAsync(mac);
            } catch (KeepException kex) {
                context.SetError("invalid_grant", $"Error:{kex.Error.ToString()}, {kex.Message}");
                return;
            }

            if (repo.CurrentUser == null) return;

            // Claims are name, sub (user id) and instance (instance id), all taken from the
            // repository's current user and instance.
            var identity = new ClaimsIdentity(context.Options.AuthenticationType);
            identity.AddClaim(new Claim(ClaimTypes.Name, repo.CurrentUser.Username));
            identity.AddClaim(new Claim("sub", repo.CurrentUser.Id.ToString()));
            identity.AddClaim(new Claim("instance", repo.CurrentInstance.Id.ToString()));

            // These properties travel with the ticket. TokenEndpoint echoes them into the
            // response, and GrantRefreshToken reads as:client_id, which is stored as an empty
            // string when the request had no client id.
            var props = new Microsoft.Owin.Security.AuthenticationProperties(
                new Dictionary<string, string> {
                    {
                        "as:client_id", (context.ClientId == null) ? string.Empty : context.ClientId
                    },
                    {
                        "userName", repo.CurrentUser.Username
                    },
                    {
                        "instance", repo.CurrentInstance.Id.ToString()
                    }
                });

            var allowedOrigin = context.OwinContext.Get<string>("as:clientAllowedOrigin");
            // A client that set no origin, or a request that never passed
            // ValidateClientAuthentication, gets the wildcard origin.
            if (allowedOrigin == null) allowedOrigin = "*";

            context.OwinContext.Response.Headers.Add("Access-Control-Allow-Origin", new string[] { allowedOrigin });

            var ticket = new Microsoft.Owin.Security.AuthenticationTicket(identity, props);
            // The ticket is validated before the Login event is published, so the event describes
            // a login that has already been accepted.
            context.Validated(ticket);

            // The event links the user and, if there is one, the user's Person link.
            // SingleOrDefault throws when the user has more than one Person link.
            var objectLinks = new List<ObjectLink> {repo.CurrentUser.AsObjectLink("User")};
            var personLink = repo.CurrentUser.ObjectLinks.SingleOrDefault(x => x.Relation == "Person");
            if (personLink != null) {
                objectLinks.Add(personLink);
            }

            // The Login event is filed under the container's own instance id and carries the
            // user's common name, not the login name.
            await EventMessageController.PublishEventAsync(
                SystemRepo.Mapper,
                SystemRepo.Repository,
                SystemRepo.MessageService,
                repo.CurrentInstance.Id.ToString(),
                "KeepApi",
                new Moniker {
                    Namespace = "KeepApiEvents",
                    Nickname = "Login"
                },
                DateTime.UtcNow, clientDeviceId,
                new {
                    result = "Passed",
                    user = new {
                        username = repo.CurrentUser.CommonName
                    }
                }.ToBsonDocument(),
                bypassPermissions: false, bypassPush: false, objectLinks: objectLinks.ToArray());
        }

        /// <summary>
        /// Runs the resource-owner password grant in a fixed order: read the form, divert MAC
        /// logins, resolve and license-check the instance, set the CORS header, parse the user
        /// name, authenticate, then turn failures into OAuth errors. The first failing step calls
        /// SetError and the later steps are skipped.
        /// </summary>
        public override async Task GrantResourceOwnerCredentials(Microsoft.Owin.Security.OAuth.OAuthGrantResourceOwnerCredentialsContext context) {

            Instance instance;
            // license and actualLicense are only used for the checks and are cleared again before
            // the method goes on.
            License license = null;
            Portable.Licensing.License actualLicense = null;

            var body = await context.Request.ReadFormAsync();

            // A missing instance field becomes an empty string, which is passed to the instance
            // lookup as is. The other optional fields become null.
            var scopeInstanceName = body.Any(x => x.Key == "instance") ? body["instance"] : string.Empty;
            var newPassword = body.Any(x => x.Key == "newpassword") ? body["newpassword"] : null;
            var onetimepassword = body.Any(x => x.Key == "onetimepassword") ? body["onetimepassword"] : null;
            // This flag is later compared with the exact string "True", so values such as "true"
            // or "1" do not trigger the SMS.
            var sendonetimepassword = body.Any(x => x.Key == "sendonetimepassword") ? body["sendonetimepassword"] : null;
            var mac = body.Any(x => x.Key == "serviceContainerMac") ? body["serviceContainerMac"] : null;
            var clientDeviceId = context.Request.Headers.GetValues("Keep-DeviceId")?.FirstOrDefault();

            // A posted MAC takes precedence over any user name and password in the same request.
            if (!string.IsNullOrEmpty(mac)) {
                await GrantResourceOwnerCredentailsForServiceContainer(context);
                return;
            }

            try {
                // The assignment inside the expression keeps the instance for the claims later on.
                // Single requires exactly one InstanceScope link; any other count throws
                // InvalidOperationException, which the catch below does not handle.
                var scopeInstance = (instance =
                        await Repository.GetInstanceByFqdn(scopeInstanceName))
                    .ObjectLinks.Single(x => x.Relation == "InstanceScope");

                // Finds every license whose AppliesToInstance link points at the object that the
                // instance's scope link refers to.
                var licenses =
                    await Repository.QueryFor<License>().Where(
                            x => x.ObjectLinks.Any(r => r.Relation == "AppliesToInstance" && r.LinkedObjectId == scopeInstance.LinkedObjectId))
                        .ToListAsync();
                // The newest license wins, ordered by the creation time inside its ObjectId. For
                // example, if licenses A and B were created at t1 < t2, B is checked and A is
                // ignored.
                license = licenses.OrderByDescending(r => r.Id.CreationTime).FirstOrDefault();

                // Three cases: an instance in a folder with no license fails; an instance outside
                // any folder with no license skips the checks; any instance that has a license,
                // whether in a folder or not, must pass the signature and expiry checks.
                if (instance.InFolderId != null && license == null) {
                    string message = "Instance is missing a License";
                    // The requested instance is not trusted yet, so failure events here are filed
                    // under the system repository's current instance with placeholder user data.
                    await EventMessageController.PublishEventAsync(SystemRepo.Mapper, SystemRepo.Repository, SystemRepo.MessageService,
                        SystemRepo.Repository.CurrentInstance.Id.ToString(),
                        "KeepApi",
                        new Moniker {
                            Namespace = "KeepApiEvents",
                            Nickname = "LoginFailed"
                        },
                        DateTime.UtcNow, clientDeviceId,
                        data: new {
                            result = "Failed",
                            message,
                            user = new {
                                username = "User not supplied",
                                account = new {
                                    name = "na"
                                }
                            }
                        }.ToBsonDocument(), bypassPermissions: false, bypassPush: false);

                    Serilog.Log.Error("Login attempted to instance {instance} but no license was found", scopeInstanceName);
                    context.SetError("instance_missing_license", "The instance is missing a license.");
                    return;
                } else if (license == null && (instance.InFolderId == null)) {
                    //skip license checks for instances that are not in a folder
                } else {
                    // The certificate is stored as XML text. A malformed certificate throws while
                    // parsing, and that exception is not caught here.
                    var licenseDoc = XDocument.Parse(license.Certificate);
                    actualLicense = Portable.Licensing.License.Load(licenseDoc.CreateReader());

                    // The license must be signed by the key whose public half is kept in the
                    // resources. Any edit to the license XML fails this check.
                    if (!actualLicense.VerifySignature(Resources.PublicLicenseKey)) {
                        var message = "Instance License has been tampered";
                        await EventMessageController.PublishEventAsync(SystemRepo.Mapper, SystemRepo.Repository, SystemRepo.MessageService,
                            SystemRepo.Repository.CurrentInstance.Id.ToString(),
                            "KeepApi",
                            new Moniker {
                                Namespace = "KeepApiEvents",
                                Nickname = "LoginFailed"
                            },
                            DateTime.UtcNow, clientDeviceId,
                            data: new {
                                result = "Failed",
                                message,
                                user = new {
                                    username = "User not supplied",
                                    account = new {
                                        name = "na"
                                    }
                                }
                            }.ToBsonDocument(), bypassPermissions: false, bypassPush: false);

                        Serilog.Log.Error("Login attempted to instance {instance} but license has been tampered", scopeInstanceName);
                        context.SetError("instance_license_tampered", "The instance license has been tampered");
                        return;
                    } else if (actualLicense.Type == Portable.Licensing.LicenseType.Trial && actualLicense.Expiration < DateTime.UtcNow) {
                        var message = "Instance license has expired";
                        await EventMessageController.PublishEventAsync(SystemRepo.Mapper, SystemRepo.Repository, SystemRepo.MessageService,
                            SystemRepo.Repository.CurrentInstance.Id.ToString(),
                            "KeepApi",
                            new Moniker {
                                Namespace = "KeepApiEvents",
                                Nickname = "LoginFailed"
                            },
                            DateTime.UtcNow, clientDeviceId,
                            data: new {
                                result = "Failed",
                                message,
                                user = new {
                                    username = "User not supplied",
                                    account = new {
                                        name = "na"
                                    }
                                }
                            }.ToBsonDocument(), bypassPermissions: false, bypassPush: false);

                        Serilog.Log.Error("Login attempted to instance {instance} but the license has expired", scopeInstanceName);
                        context.SetError("instance_license_expired", "The instance license has expired.");
                        return;
                    } else {
                        // A license that passes is not kept; the rest of the method needs only the
                        // instance.
                        actualLicense = null;
                    }
                }

                scopeInstance = null;
                license = null;

            } catch (KeepException kex) {
                // A missing instance gets a message naming the instance and the request URI, and
                // other errors keep their own message. Either way the client receives
                // instance_not_found.
                string message = kex.Error == KeepExceptionMessages.InstanceDoesNotExist
                    ? $"Unable to find instance {scopeInstanceName} from the Request URI {context.Request.Uri}"
                    : kex.Message;

                await EventMessageController.PublishEventAsync(SystemRepo.Mapper, SystemRepo.Repository, SystemRepo.MessageService,
                    SystemRepo.Repository.CurrentInstance.Id.ToString(),
                    "KeepApi",
                    new Moniker {
                        Namespace = "KeepApiEvents",
                        Nickname = "LoginFailed"
                    },
                    DateTime.UtcNow, clientDeviceId,
                    data: new {
                        result = "Failed",
                        message,
                        user = new {
                            username = "User not supplied",
                            account = new {
                                name = "na"
                            }
                        }
                    }.ToBsonDocument(), bypassPermissions: false, bypassPush: false);

                Serilog.Log.Error(kex, "Login attempted to instance {instance} but no instance was found by that name", scopeInstanceName);
                context.SetError("instance_not_found", "The instance name is not found.");
                return;
            }

            var allowedOrigin = context.OwinContext.Get<string>("as:clientAllowedOrigin");
            if (allowedOrigin == null) allowedOrigin = "*";

            // The header is added before the user name is checked, so later login failures also
            // carry it.
            context.OwinContext.Response.Headers.Add("Access-Control-Allow-Origin", new string[] { allowedOrigin });

            var instanceAndUsernameTransform = new System.Text.RegularExpressions.Regex(@"^((?<domain>[a-zA-Z0-9_.\-]*)\\)?(?<username>[a-zA-Z0-9_@.\-]{2,})$");
            if (instanceAndUsernameTransform.IsMatch(context.UserName)) {
                var groups = instanceAndUsernameTransform.Match(context.UserName).Groups;

                string instanceName = groups["domain"].Value;
                // Without a prefix the user is looked up in the instance named in the form.
                if (string.IsNullOrEmpty(instanceName)) {
                    instanceName = scopeInstanceName;
                }
                string userName = groups["username"].Value;
                // High is the default so that a failure before the settings are read still yields
                // only the generic error messages.
                var securityLevel = SecurityLevels.High;

                try {
                    var settings = await Repository.GetInstanceSettingsByFqdnAsync(instanceName);
                    // An instance with no settings, or no level set, is treated as High.
                    securityLevel = settings?.SecurityLevel ?? SecurityLevels.High;

                    // Authenticates the user and applies a password change or a one-time password
                    // when those fields were posted. Failures arrive as exceptions whose Error
                    // code drives the branches below.
                    var repo = await Repository.GetRepositoryForUserAsync(
                        instanceName, userName, context.Password, newPassword, onetimepassword);

                    if (repo.CurrentUser != null) {
                        var identity = new ClaimsIdentity(context.Options.AuthenticationType);
                        // The Name claim and the userName property keep the raw form value, prefix
                        // included. The instance claim uses the instance resolved from the form,
                        // not the one named by the prefix.
                        identity.AddClaim(new Claim(ClaimTypes.Name, context.UserName));
                        identity.AddClaim(new Claim("sub", repo.CurrentUser.Id.ToString()));
                        identity.AddClaim(new Claim("instance", instance.Id.ToString()));
                        var dict = new Dictionary<string, string> {
                            {
                                "as:client_id", (context.ClientId == null) ? string.Empty : context.ClientId
                            },
                            {
                                "userName", context.UserName
                            },
                            {
                                "instance", instance.Id.ToString()
                            }
                        };

                        var props = new Microsoft.Owin.Security.AuthenticationProperties(dict);

                        var ticket = new Microsoft.Owin.Security.AuthenticationTicket(identity, props);
                        context.Validated(ticket);

                        var objectLinks = new List<ObjectLink> {repo.CurrentUser.AsObjectLink("User")};
                        var personLink = repo.CurrentUser.ObjectLinks.SingleOrDefault(x => x.Relation == "Person");
                        if (personLink != null) {
                            objectLinks.Add(personLink);
                        }
                        // The Login event is filed under the instance from the form and links the
                        // user and, if present, the Person.
                        await EventMessageController.PublishEventAsync(
                            SystemRepo.Mapper,
                            SystemRepo.Repository,
                            SystemRepo.MessageService,
                            instance.Id.ToString(),
                            "KeepApi",
                            new Moniker {
                                Namespace = "KeepApiEvents",
                                Nickname = "Login"
                            },
                            DateTime.UtcNow, clientDeviceId,
                            new {
                                result = "Passed",
                                user = new {
                                    username = repo.CurrentUser.CommonName
                                }
                            }.ToBsonDocument(),
                            bypassPermissions: false, bypassPush: false, objectLinks: objectLinks.ToArray());
                    }
                } catch (KeepException kex) {
                    // The client is told to retry with a newpassword field; the exception's
                    // message is passed through to it.
                    if (kex.Error == KeepExceptionMessages.NewPasswordRequired) {
                        await EventMessageController.PublishEventAsync(SystemRepo.Mapper, SystemRepo.Repository, SystemRepo.MessageService,
                            instance.Id.ToString(),
                            "KeepApi",
                            new Moniker {
                                Namespace = "KeepApiEvents",
                                Nickname = "LoginFailed"
                            },
                            DateTime.UtcNow, clientDeviceId,
                            data: new {
                                result = "Failed",
                                message = kex.Message,
                                account = new {
                                    name = (string.IsNullOrEmpty(userName) ? "na" : userName)
                                }
                            }.ToBsonDocument(), bypassPermissions: false, bypassPush: false);

                        context.SetError("new_password_required", kex.Message);
                    } else if (kex.Error == KeepExceptionMessages.MustSupplyTwoFactorPassword) {
                        // An SMS is sent only when the client asks for it with the exact string
                        // "True". Item1 of the repository result is the phone number and Item2 is
                        // the one-time password.
                        if(sendonetimepassword == "True") {
                            try {
                                // The parameterless constructor takes the AWS SDK's default
                                // credential and region resolution.
                                using(var client = new AmazonSimpleNotificationServiceClient()) {
                                    var data = await Repository.GetMobileNumberAndOneTimePasswordForUserAsync(instanceName, userName);
                                    var request = new Amazon.SimpleNotificationService.Model.PublishRequest() {
                                        Message = $"Please use this one time authentication token to login with Keep by Lanmerel: {data.Item2}",
                                        PhoneNumber = data.Item1
                                    };
                                    await client.PublishAsync(request);
                                }
                            } catch(Exception) {
                                //gulp
                            }
                        }

                        // This error is returned whether or not an SMS went out, and no
                        // LoginFailed event is published for this case.
                        context.SetError("one_time_password_required", "User has two factor authentication turned on.  Please authenticate with 'instance', 'username', 'password' and 'onetimepassword' values");
                    } else {
                        await EventMessageController.PublishEventAsync(SystemRepo.Mapper, SystemRepo.Repository, SystemRepo.MessageService,
                            instance.Id.ToString(),
                            "KeepApi",
                            new Moniker {
                                Namespace = "KeepApiEvents",
                                Nickname = "LoginFailed"
                            },
                            DateTime.UtcNow, clientDeviceId,
                            data: new {
                                result = "Failed",
                                message = kex.Message,
                                account = new {
                                    name = (string.IsNullOrEmpty(userName) ? "na" : userName)
                                }
                            }.ToBsonDocument(), bypassPermissions: false, bypassPush: false);

                        // The generic text is the default, and a specific code is revealed only
                        // when the instance's level allows it. For example, IncorrectPassword
                        // gives incorrect_password when securityLevel <= Medium and plain
                        // invalid_grant otherwise. Disabled and locked-out users need <= Low.
                        // Expired passwords and complexity failures are always reported
                        // specifically.
                        var err = "invalid_grant";
                        var message = "The user name or password is incorrect";
                        switch(kex.Error) {
                            case KeepExceptionMessages.IncorrectPassword:
                                if(securityLevel <= SecurityLevels.Medium) {
                                    err = "incorrect_password";
                                    message = "Password is incorrect";
                                }
                                break;
                            case KeepExceptionMessages.IncorrectTwoFactorPassword:
                                if(securityLevel <= SecurityLevels.Medium) {
                                    err = "incorrect_tfacode";
                                    message = "two factor authentication code is incorrect";
                                }
                                break;
                            case KeepExceptionMessages.PasswordExpired:
                                err = "password_expired";
                                message = "Password has expired";
                                break;
                            case KeepExceptionMessages.UserDoesNotExist:
                                if(securityLevel <= SecurityLevels.Medium) {
                                    err = "user_notfound";
                                    message = "User name not found";
                                }
                                break;
                            case KeepExceptionMessages.UserIsDisabled:
                                if(securityLevel <= SecurityLevels.Low) {
                                    err = "user_disabled";
                                    message = "User is disabled";
                                }
                                break;
                            case KeepExceptionMessages.UserIsLockedOut:
                                if(securityLevel <= SecurityLevels.Low) {
                                    err = "user_lockedout";
                                    message = "User is locked out";
                                }
                                break;
                            case KeepExceptionMessages.UserCannotChangePassword:
                                if(securityLevel <= SecurityLevels.Medium) {
                                    err = "incorrect_usage";
                                    message = "User cannot change password";
                                }
                                break;
                            case KeepExceptionMessages.PasswordDoesNotMeetComplexityRule:
                                err = "password_doesnot_meet_complexity_rule";
                                message = "Password does not meet Complexity Rule";
                                break;
                        }

                        context.SetError(err, message);
                    }
                }
            } else {
                // Names that fail the pattern are rejected before any repository call is made.
                Serilog.Log.Error("Malformed instance\\username.  {Username}", context.UserName);
                context.SetError("invalid_grant", "Instance name or username contains invalid characters.");
            }

        }

        /// <summary>
        /// Re-issues the ticket on refresh only if the client that refreshes is the one the token
        /// was issued to. Tickets from both grant paths here always carry as:client_id, so the
        /// lookup finds it.
        /// </summary>
        public override Task GrantRefreshToken(Microsoft.Owin.Security.OAuth.OAuthGrantRefreshTokenContext context) {
            var originalClient = context.Ticket.Properties.Dictionary["as:client_id"];
            var currentClient = context.ClientId;

            if (originalClient != currentClient) {
                context.SetError("invalid_clientId", "Refresh token is issued to a different clientId.");
                return Task.FromResult<object>(null);
            }

            // Change auth ticket for refresh token requests
            var newIdentity = new ClaimsIdentity(context.Ticket.Identity);

            // Any earlier newClaim is removed before the new one is added, so repeated refreshes
            // keep a single copy.
            var newClaim = newIdentity.Claims.FirstOrDefault(c => c.Type == "newClaim");
            if (newClaim != null) {
                newIdentity.RemoveClaim(newClaim);
            }
            newIdentity.AddClaim(new Claim("newClaim", "newValue"));

            // The old properties are carried over, so the client id, user name and instance
            // survive every refresh and reach TokenEndpoint again.
            var newTicket = new Microsoft.Owin.Security.AuthenticationTicket(newIdentity, context.Ticket.Properties);
            context.Validated(newTicket);

            return Task.FromResult<object>(null);
        }

        /// <summary>
        /// Echoes every ticket property into the token JSON. A login response therefore includes
        /// as:client_id, userName and instance next to access_token.
        /// </summary>
        public override Task TokenEndpoint(Microsoft.Owin.Security.OAuth.OAuthTokenEndpointContext context) {
            foreach (KeyValuePair<string, string> property in context.Properties.Dictionary) {
                context.AdditionalResponseParameters.Add(property.Key, property.Value);
            }

            return Task.FromResult<object>(null);
        }
    }
}
