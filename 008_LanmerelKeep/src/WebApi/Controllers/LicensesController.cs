namespace Lanmerel.Keep.WebApi.Controllers
{
    using AutoMapper;
    using Lanmerel.Keep.DomainModel;
    using Lanmerel.Keep.WebApi.Model;
    using MongoDB.Bson;
    using System;
    using System.Collections.Generic;
    using System.Net;
    using System.Threading.Tasks;
    using System.Web.Http;
    using System.Xml.Linq;

    /// <summary>
    /// Methods to upload and retrieve licenses from the web api
    /// </summary>
    [RoutePrefix("api/f/{folderId}/licenses")]
    public class LicensesController : BaseController<License, LicenseInfo>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LicensesController"/> class.
        /// </summary>
        /// <param name="factory">The factory.</param>
        /// <param name="mapper">The mapper.</param>
        /// <param name="messageService">The message service.</param>
        public LicensesController(IRepositoryFactory factory, IMapper mapper, ISendMessage messageService ) : base( factory, mapper, messageService )
        {
        }

        /// <summary>
        /// Gets the licenses appicable to this instance
        /// </summary>
        /// <param name="folderId"></param>
        /// <returns></returns>
        [Route(""), HttpGet]
        public async Task<IHttpActionResult> GetLicensesForInstance([FromUri]string folderId)
        {
            try
            {
                var repo = await Repository;
                // See if we can find the instance and the licenses links to it
                var (instance, licenses) = await repo.GetLicensesForInstance(folderId);

                List<LicenseInfo> licensesForInstance = new List<LicenseInfo>();
                foreach (var license in licenses)
                {
                    // This per-licence catch keeps one unreadable certificate from failing the
                    // whole list. That licence is logged and skipped.
                    try
                    {
                        // Ensure that license has not been tampered with
                        var doc = XDocument.Parse(license.Certificate);
                        var puckLicenseInformation = Portable.Licensing.License.Load(doc.CreateReader());
                        // Only the signature is checked here. Licence type and expiry are not
                        // filtered, so expired trials are still returned.
                        if (!puckLicenseInformation.VerifySignature(Properties.Resources.PublicLicenseKey))
                        {
                            Serilog.Log.Error("{instance} Tampered License detected {key}", repo.CurrentInstance.CommonName, license.Id.ToString());
                            // A tampered licence is logged and left out of the result. The caller
                            // gets no error for it.
                            continue;
                        }
                        licensesForInstance.Add( Mapper.Map<LicenseInfo>(license));
                    }
                    catch(Exception exLicesne)
                    {
                        Serilog.Log.Error(exLicesne, "{instance} Unexptected error in processing license {key}", repo.CurrentInstance.CommonName, license.Id.ToString() );
                    }
                }
                return Ok(licensesForInstance);
            }
            catch( Exception ex )
            {
                // Failures outside the per-licence loop, such as repository lookup errors, are
                // returned as 400 with the exception type name and message.
                return this.StatusCodeWithContent(HttpStatusCode.BadRequest, (ex.GetType().Name, ex.Message) );
            }

        }

        /// <summary>
        /// The get license asynchronous.
        /// </summary>
        /// <param name="folderId">The folder identifier.</param>
        /// <param name="id">The identifier.</param>
        /// <returns>A task returning an IActionResult</returns>
        [Route("{id}"), HttpGet]
        public async Task<IHttpActionResult> GetLicenseAsync([FromUri] string folderId, [FromUri] string id)
        {
            try
            {
                var repo = await Repository;
                var license = await repo.SingleByIdAsync<License>(id.AsObjectId(), "Read");
                // This endpoint checks type and expiry as well as the signature, unlike the list
                // endpoint. An expired trial can therefore appear in the list but get 409 here.
                var (isValidLicense, _ ) = IsValidLicense(license.Certificate);
                if ( !isValidLicense )
                {
                    return this.StatusCodeWithContent(HttpStatusCode.Conflict, ("TamperedLicense", "Tampled license detected"));
                }
                return Ok(Mapper.Map<LicenseInfo>(license));
            }
            catch( Exception exGet )
            {
                // Any error here, including a missing licence or a certificate that cannot be
                // parsed, becomes a 500 response.
                Serilog.Log.Error( exGet, "Unexpected error in GetLicenseAsync");
                return InternalServerError(exGet);
            }
        }

        /// <summary>
        /// Posts a new Certificate
        /// The license can be a perpetual license or time based. 
        /// The certificate will be lodged at the instance level (folder id) of the device
        /// </summary>
        /// <param name="folderId">The folder identifier.</param>
        /// <param name="certificate">The license certificate.</param>
        /// <returns>A task returning an IActionResult</returns>
        [Route(""), HttpPost]
        public async Task<IHttpActionResult> PostNewLicense([FromUri] string folderId, [FromBody] string certificate)
        {
            // First check if this is a valid license (not tampered with)
            // Second, for valid licenses process it else flag it as tampered license

            var (isValidLicense, licenseIdentifier) = IsValidLicense(certificate);
            // Validation runs before the repository is touched, so a rejected certificate is
            // answered with 409 and nothing is read or stored.
            if ( !isValidLicense )
            {
                return this.StatusCodeWithContent(HttpStatusCode.Conflict, ("TamperedLicense", "Tampered license detected"));
            }

            try
            {
                var repo = await Repository;
                // Obtain the instance
                var instance = await repo.SingleByIdAsync<Instance>(folderId.AsObjectId(), "Update");
                // The same UTC timestamp is reused in the common name. The event time below takes
                // its own reading of the clock.
                DateTime utcNow = DateTime.UtcNow;

                License newLicense = new License()
                {
                    CommonName = $"License for {instance.CommonName} Created {utcNow}",
                    ObjectLinks = new [] { instance.AsObjectLink("AppliesToInstance") },
                    Certificate = certificate,
                    LicenseIdentifier = licenseIdentifier.ToString()
                };

                // The licence is added under the folder id from the route, which is also the
                // instance it links to.
                await repo.AddAsync(newLicense, folderId);

                // The mapped result is built once and used both as the event's AfterData and as
                // the response body, so the two always match.
                var itemInfo = Mapper.Map<LicenseInfo>(newLicense);
                // The licence is already stored at this point. A failed audit publish is only
                // logged, and the request still returns the new licence.
                try
                {
                    await EventMessageController.PublishEventAsync(
                        Mapper,
                        repo,
                        MessageService,
                        folderId, 
                        WebApiAppKey,
                        ObjectModMoniker,
                        DateTime.UtcNow,
                        ClientDeviceId, new ObjectModEventData()
                        {
                            ClientDeviceId = ClientDeviceId,
                            CommonName = newLicense.CommonName,
                            Action = "POST",
                            Key = newLicense.Id.ToString(),
                            Href = Request.RequestUri.AbsolutePath,
                            Types = new string[] { newLicense.GetType().Name },
                            User = new ObjectLinkItem() { CommonName = repo.CurrentUser.CommonName, LinkedObjectKey = repo.CurrentUser.Id.ToString(), Relation = "User" },
                            AfterData = itemInfo
                        }.ToBsonDocument(), true, false,
                        new ObjectLink[] { newLicense.AsObjectLink(newLicense.GetType().Name), repo.CurrentUser.AsObjectLink("User") });
                }
                catch(Exception exPublish )
                {
                    Serilog.Log.Error( exPublish, "Failed to publish audit event for PostLicense. {message}", exPublish.Message );
                }
                return Ok(itemInfo);
            }
            catch(Exception exPost )
            {
                Serilog.Log.Error(exPost, "Unexpected error in PostNewLicense");
                return InternalServerError(exPost);
            }
        }

        // The certificate information for the license
        // Note we need to first verify that the certificate has not been tampered with
        // Tampred meaning that
        // 1. The license is of Portable license type
        // 2. The signature of the license does not match
        // Else if it is a portable license but expired flag it.
        private (bool isValid, Guid licenseId) IsValidLicense( string certificate )
        {
            // Ensure that license has not been tampered with
            var doc = XDocument.Parse(certificate);
            // Malformed XML or a certificate Portable.Licensing cannot load throws out of this
            // method instead of returning false, so each caller's own exception handling decides
            // the response.
            var puckLicenseInformation = Portable.Licensing.License.Load(doc.CreateReader());
            // A licence passes only if its signature verifies and it is either Standard, with no
            // expiry check, or Trial with an expiration still after the current UTC time. Any
            // other type fails even with a good signature.
            if (!puckLicenseInformation.VerifySignature(Properties.Resources.PublicLicenseKey) ||
                (puckLicenseInformation.Type != Portable.Licensing.LicenseType.Standard &&
                (puckLicenseInformation.Type != Portable.Licensing.LicenseType.Trial ||
                !(puckLicenseInformation.Expiration > DateTime.UtcNow))))
            {
                // Guid.Empty is only a placeholder here; callers read the id only when the flag is
                // true.
                return (false, Guid.Empty);
            }
            return (true, puckLicenseInformation.Id);
        }
    }
}
