#region Using Directives

using System;
using System.Linq;
using System.Net;

using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Web.Http;

using AutoMapper;
using Amazon.SimpleNotificationService;
using MongoDB.Bson;

using Lanmerel.Keep.DomainModel;
using Lanmerel.Keep.WebApi.Model;

#endregion

namespace Lanmerel.Keep.WebApi.Controllers
{
    /// <summary>
    /// The MobilePlatformAppEndpoint controller.
    /// </summary>
    /// <remarks>
    /// Nested under the Folder the Current User is attempting to 
    /// interact with as Mobile User is logging in to their account.
    /// </remarks>
    [RoutePrefix("api/f/{folderId}/mobileplatformappendpoint")]
    public class MobilePlatformAppEndpointController : BaseCrudController<MobilePlatformAppEndpoint, MobilePlatformAppEndpointInfo>
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="MobilePlatformAppEndpointController" /> class.
        /// </summary>
        /// <param name="factory">
        /// The factory.
        /// </param>
        /// <param name="mapper">
        /// The mapper.
        /// </param>
        public MobilePlatformAppEndpointController(IRepositoryFactory factory, IMapper mapper, ISendMessage messageService) :
            base(factory, mapper, messageService)
        {
        }

        #endregion

        #region Controller actions

        /// <summary>
        /// Unregisters Mobile Apps that are linked with the Person Identified
        /// on the request.
        /// </summary>
        /// <param name="folderId">
        /// The Object Id for the Folder where the associated Person
        ///  object resides.
        /// </param>
        /// <param name="arn">
        /// The Amazon Resource Name for the Endpoint where the MobileApp is
        /// registered.
        /// </param>
        [Route]
        [HttpDelete]
        public async Task<IHttpActionResult> Delete(
            [FromUri] string folderId,
            [FromUri] string arn
        )
        {
            try
            {
                var repo = await Repository;
                var person = await repo.GetPersonForUserAsync(repo.CurrentUser.InFolderId.ToString(), repo.CurrentUser.Id.ToString());
                if (person == null)
                    throw new KeepException(KeepExceptionMessages.MissingPersonForUser, $"User {repo.CurrentUser.Username} does not have an associated Person object");



                // The match requires both the ARN and a "Person" link to the current user's
                // person, so a caller can only remove their own registrations.
                var mobilePlatformAppEndpointLinkedToPerson =
                    await
                        repo.SingleByPredicateAsync<MobilePlatformAppEndpoint>(
                            x => x.ObjectLinks.Any(l => l.LinkedObjectId == person.Id && l.Relation == "Person") &&
                                 x.AmazonResourceName == arn,
                            "Delete"
                        );

                // The stored record is deleted before the provider endpoint. The provider step's
                // true/false result is not checked, so the response is 200 even if deregistration
                // fails.
                await repo.DeleteAsync<MobilePlatformAppEndpoint>(folderId, mobilePlatformAppEndpointLinkedToPerson.Id.ToString(), true);
                await DeregisterEndpointAsync(mobilePlatformAppEndpointLinkedToPerson.AmazonResourceName);

                return Ok();
                
            } catch (KeepException kx) {

                // ObjectNotFound becomes 404. Any other KeepException becomes 400 carrying its
                // error code and message. Other exception types are not caught here.
                if (kx.Error == KeepExceptionMessages.ObjectNotFound)
                    return NotFound();
                else
                    return this.StatusCodeWithContent(
                        HttpStatusCode.BadRequest,
                        new 
                        { 
                            kx.Error, 
                            kx.Message 
                        }
                    );
            }
            
        }



        /// <summary>
        /// Adds a "Mobile Platform" object for the given platform
        /// <param name="folderId">
        /// The Object Id for the Folder where the associated Person
        /// object resides.
        /// </param>
        /// </summary>
        /// <param name="item"></param>
        /// <returns>An HTTP response Status 200 message if successful, status 4xx otherwise.</returns>
        [Route]
        [HttpPost]
        public async Task<IHttpActionResult> Post([FromUri] string folderId, [FromBody] MobilePlatformAppEndpointRegisterRequest item)
        {
            try
            {
                // The device token is checked before any repository or provider call. A missing
                // token returns 400 with a NullArgument error.
                if (string.IsNullOrEmpty(item.DeviceToken))
                    return this.StatusCodeWithContent(
                       HttpStatusCode.BadRequest,
                       new
                       {
                           Error = "NullArgument",
                           Message = "Missing DeviceToken"
                       }
                    );

                var repo = await Repository;

                // find which app the request is trying to interact with
                var mobileApp = await repo.SingleByPredicateAsync<App>(x => x.ApiKey == item.MobileAppKey, "Read");

                // find what mobile platform app endpoint they may be trying to use
                var mobilePlatformApp =
                    await
                        repo.SingleByPredicateAsync<MobilePlatformApp>(
                            x =>
                                 x.IsSandboxed == item.IsSandboxed &&
                                 x.Platform == item.Platform &&
                                 x.ObjectLinks.Any(l =>
                                                     l.Relation == "MobileApp" &&
                                                     l.LinkedObjectId == mobileApp.Id
                                                 ),
                            "Read"
                        );

                // The person comes from the signed-in user's own folder and id, not from the route
                // folderId.
                var person = await repo.GetPersonForUserAsync(repo.CurrentUser.InFolderId.ToString(), repo.CurrentUser.Id.ToString());
                if (person == null)
                    throw new KeepException(KeepExceptionMessages.MissingPersonForUser, $"User {repo.CurrentUser.Username} does not have an associated Person object");

                // an existing endpoint is only refreshed when it is registered
                // against this person; otherwise a new endpoint is created.
                var existingEndpointArn = item.AmazonResourceName;

                // A supplied ARN is trusted only if it is already stored against the current
                // person. This keeps one user from refreshing an endpoint registered to someone
                // else.
                if (!string.IsNullOrEmpty(existingEndpointArn))
                {
                    try
                    {
                        await repo.SingleByPredicateAsync<MobilePlatformAppEndpoint>(
                            x => x.ObjectLinks.Any(l => l.LinkedObjectId == person.Id && l.Relation == "Person") &&
                                 x.AmazonResourceName == existingEndpointArn,
                            "Read"
                        );
                    }
                    catch (KeepException lookupEx) when (lookupEx.Error == KeepExceptionMessages.ObjectNotFound)
                    {
                        // An unknown or foreign ARN is discarded, so a fresh endpoint is created
                        // instead.
                        existingEndpointArn = null;
                    }
                }

                // Custom data is serialised to JSON and stored on the provider endpoint when it is
                // created.
                var endpointArn = await RegisterEndpointAsync(
                    mobilePlatformApp.AmazonResourceName,
                    item.DeviceToken,
                    existingEndpointArn,
                    // custom data to add when initializing the platform 
                    // endpoint object.
                    new
                    {
                        CreatedDate = DateTime.UtcNow,
                        DeviceName = item.DeviceName,
                        Instance = repo.CurrentInstance.FullyQualifiedDomainName,
                        Username = repo.CurrentUser.Username
                    }
                );

                // An empty ARN means the provider did not create the endpoint (the reason is
                // logged), so nothing is saved and 400 is returned, as for a missing token.
                if (string.IsNullOrEmpty(endpointArn))
                    return this.StatusCodeWithContent(
                       HttpStatusCode.BadRequest,
                       new
                       {
                           Error = "UnableToCreateEndpoint",
                           Message = "Unable to create SNS Platform Endpoint"
                       }
                    );

                // The record is saved only after the provider call has produced an ARN value, and
                // only when this person holds none with that ARN (the provider hands back the
                // endpoint it already holds for the token): one already stored is only refreshed.
                // Its result is the only thing returned to the client.
                try
                {
                    await repo.SingleByPredicateAsync<MobilePlatformAppEndpoint>(
                        x => x.ObjectLinks.Any(l => l.LinkedObjectId == person.Id && l.Relation == "Person") &&
                             x.AmazonResourceName == endpointArn,
                        "Read"
                    );
                }
                catch (KeepException lookupEx) when (lookupEx.Error == KeepExceptionMessages.ObjectNotFound)
                {
                    await repo.AddMobilePlatformAppEndpointAsync(
                        folderId,
                        mobilePlatformApp,
                        person,
                        new MobilePlatformAppEndpoint
                        {
                            DeviceName = item.DeviceName,
                            CommonName = item.DeviceName,
                            DeviceToken = item.DeviceToken,
                            AmazonResourceName = endpointArn
                        }
                    );
                }

                // only return the resulting generated resource name if 
                // the person was updated successfully.
                return Ok(endpointArn);

            } catch (KeepException kx) {

                // This uses the same mapping as Delete: ObjectNotFound becomes 404, and any other
                // KeepException becomes 400 with its error and message.
                if (kx.Error == KeepExceptionMessages.ObjectNotFound)
                    return NotFound();
                else
                    return this.StatusCodeWithContent(
                        HttpStatusCode.BadRequest,
                        new
                        {
                            kx.Error,
                            kx.Message
                        }
                    );
            }
        }


        private async Task<bool> DeregisterEndpointAsync(string platformEndpointArn)
        {

            // A new client is built per call from the default AWS configuration and disposed
            // afterwards.
            using (var snsClient = new AmazonSimpleNotificationServiceClient())
            {
                try
                {
                    await snsClient.DeleteEndpointAsync(
                        new Amazon.SimpleNotificationService.Model.DeleteEndpointRequest { EndpointArn = platformEndpointArn }
                    );

                    return true;
                }
                catch {
                    // Every provider error is swallowed and reported as false.
                    return false;
                }
            }

        }


        /// <summary>
        /// RegisterEndpointAsync
        /// </summary>
        /// <param name="platformEndpointArn">
        /// ARN to associate the new Endpoint with upon registration.
        /// </param>
        /// <param name="endpointArn">
        /// If you created the endpoint through Console you'll need
        /// to use this method to update the Enable and Token attributes.
        /// </param>
        private async Task<string> RegisterEndpointAsync(
            string platformEndpointArn, 
            string deviceToken,
            string endpointArn,
            object customData
        )
        {
            // The lambda captures the platform application ARN and custom data, so both create
            // attempts send identical requests and differ only by client and token.
            Func<AmazonSimpleNotificationServiceClient, string, Task<string>> createEndpoint = async (client, token) => {

                try
                {
                    return (await client.CreatePlatformEndpointAsync(
                        new Amazon.SimpleNotificationService.Model.CreatePlatformEndpointRequest
                        {
                            PlatformApplicationArn = platformEndpointArn,
                            Token = token,
                            CustomUserData = customData.ToJson()
                        }
                    )).EndpointArn;

                } catch (Amazon.SimpleNotificationService.Model.InvalidParameterException ex) {

                    // When the provider rejects a create because this device token already has an
                    // endpoint, the error text names that endpoint's ARN; it is captured here and
                    // reused rather than treated as a failure.
                    var message = new Regex(".*Endpoint (arn:aws:sns[^ ]+) already exists with the same Token.*");
                    var matched = message.Match(ex.Message);

                    if (matched.Success) {
                        // Group 1 is the ARN up to the first space after "Endpoint".
                        return matched.Groups[1].Value; // return the endpoint specific arn from the error message
                    }

                    Serilog.Log.Error(
                        ex,
                        "Unable to create SNS Platform Endpoint"
                    );

                    // Failures are logged and reported as an empty string rather than thrown, so
                    // the caller carries on to the attribute lookup.
                    return string.Empty;
                    
                } catch (Exception systemEx) {

                    Serilog.Log.Error(
                        systemEx,
                        "Unexpected error in creating SNS platform endpoint"
                    );

                    // Any other error is handled the same way, logged and turned into an empty
                    // string.
                    return string.Empty;
                }
            };

            bool updateNeeded = false;
            // An endpoint is created only when the caller has no ARN, or the ARN was dropped
            // because it is not linked to this person.
            bool createNeeded = string.IsNullOrEmpty(endpointArn);

            using (var snsClient = new AmazonSimpleNotificationServiceClient()) {

                if (createNeeded)
                {
                    endpointArn = await createEndpoint(snsClient, deviceToken);
                }


                // Look up the endpoint and make sure the data in it is current, even if it was just created
                try
                {
                    // The lookup runs even after a create, because an ARN recovered from the
                    // "already exists" error may hold a different token or be disabled.
                    var attributes = await snsClient.GetEndpointAttributesAsync(
                        new Amazon.SimpleNotificationService.Model.GetEndpointAttributesRequest { EndpointArn = endpointArn }
                    );


                    // A refresh is needed when the stored token differs from the one sent or the
                    // endpoint is not enabled. The comparison lowercases the value, so "True"
                    // counts as enabled.
                    updateNeeded = attributes.Attributes["Token"] != deviceToken || attributes.Attributes["Enabled"].ToLower() != "true";

                }
                catch (Amazon.SimpleNotificationService.Model.NotFoundException)
                {
                    // if we get a not found exception, then the endpoint is invalid so we should create a new one
                    createNeeded = true;
                }
                catch (Exception ex) {

                    Serilog.Log.Error(
                        ex,
                        "Unable to get Endpoint Attributes"
                    );
                }

                // This runs when no ARN was supplied, or when the lookup reported that the
                // endpoint no longer exists.
                if (createNeeded)
                {
                    endpointArn = await createEndpoint(snsClient, deviceToken);
                }

                // This runs only when the lookup succeeded and found stale data. It rewrites the
                // token and re-enables the endpoint in one call.
                if (updateNeeded)
                {
                    // Endpoint exists but we need to update the token and enable it
                    await snsClient.SetEndpointAttributesAsync(
                        new Amazon.SimpleNotificationService.Model.SetEndpointAttributesRequest
                        {
                            EndpointArn = endpointArn,
                            Attributes =
                            {
                            { "Token", deviceToken },
                            { "Enabled", "true" }
                            }
                        }
                    );
                }

                // This is the ARN that was created, recovered from the error message, or supplied
                // by the caller. It is empty if creation failed.
                return endpointArn;

            }

        }
        #endregion
    }
}
