/*
 * Serves the signed-in user's own account: reading the profile, accepting the EULA, changing the
 * password, managing two-factor authentication, and encrypting or decrypting data for that user.
 * Each action first awaits the Repository from the base class and then works on repo.CurrentUser
 * rather than on an id taken from the route. EULA acceptance, password changes, and TFA generation
 * and removal are followed by a call to EventMessageController.PublishEventAsync in the user's
 * folder. That call carries the client device id, the affected objects as BSON, and links to the
 * related user and person. Errors come back as ErrorResponse or anonymous objects with Error and
 * Message fields, and 409 Conflict is used where the request is well formed but account state or
 * policy refuses it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web.Http;

using AutoMapper;
using Lanmerel.Keep.DomainModel;
using Lanmerel.Keep.WebApi.Model;
using MongoDB.Bson;
using Serilog;

namespace Lanmerel.Keep.WebApi.Controllers
{
    /// <summary>
    /// This controller handles retrieving information about the currently logged on user
    /// </summary>
    [RoutePrefix("api/currentUser")]
    public class CurrentUserController: RepositoryController
    {
        public CurrentUserController(IRepositoryFactory factory, IMapper mapper, ISendMessage messageService):base(factory, mapper, messageService)
        {
        }

        [Route("")]
        [HttpGet]
        public async Task<IHttpActionResult> Get()
        {

            // Only KeepException is handled here: ObjectNotFound gives 404, and any other code
            // gives 400 with its message.
            try
            {
                var repo = await Repository;
                return Ok(Mapper.Map<Model.UserInfo>(repo.CurrentUser));

            }
            catch(KeepException ke)
            {
                if(ke.Error == KeepExceptionMessages.ObjectNotFound)
                    return NotFound();

                return BadRequest(ke.Message);
            }
        }


        [Route("accepteula")]
        [HttpPut]
        public async Task<IHttpActionResult> AcceptEULA()
        {
            try
            {
                var repo = await Repository;
                // The repository reports the outcome as a tuple: a success flag, the user before
                // and after the change, and a message that is used only when the flag is false.
                var (wasSuccessful, before, after, message) = await repo.AcceptEulaAsync();

                // A false flag returns 409 Conflict with the repository's message and skips the
                // event, so nothing is published for an acceptance that did not happen.
                if(wasSuccessful == false)
                {
                    // quick and dirty way to handle this odd situation.
                    return this.StatusCodeWithContent(HttpStatusCode.Conflict, 
                                                        new ErrorResponse{
                                                            Error = "FailedToAcceptEULA", 
                                                            Message = message });
                }

                // Both states are mapped to UserInfo so the event can carry a before view and an
                // after view; the event key and type name are taken from the before view.
                var beforeInfo = Mapper.Map<Model.UserInfo>(before);
                var afterInfo = Mapper.Map<Model.UserInfo>(after);

                // The event is published in the current user's folder under the shared
                // object-modification moniker, describing a PUT on this request's path. Publishing
                // is inside the main try, so if it throws, the catch blocks below answer 400 even
                // though AcceptEulaAsync has already returned success.
                await EventMessageController.PublishEventAsync(Mapper, 
                                                       repo,
                                                       MessageService, 
                                                       repo.CurrentUser.InFolderId.ToString(), 
                                                       WebApiAppKey, 
                                                       ObjectModMoniker, 
                                                       DateTime.Now, 
                                                       ClientDeviceId,  
                                                       new Model.ObjectModEventData{
                                                           ClientDeviceId = ClientDeviceId, 
                                                           CommonName = after.CommonName, 
                                                           Action = "PUT", 
                                                           Href = Request.RequestUri.AbsolutePath,
                                                           Key = beforeInfo.Key,
                                                           Types = new string[]{beforeInfo.GetType().Name},
                                                           User = new ObjectLinkItem{ 
                                                                        CommonName = repo.CurrentUser.CommonName, 
                                                                        LinkedObjectKey = repo.CurrentUser.Id.ToString(), 
                                                                        Relation = "User"
                                                                        },
                                                            BeforeData = beforeInfo, 
                                                            AfterData = afterInfo
                                                       }.ToBsonDocument(), 
                                                       true, false, 
                                                       // There is a related person object, but it cannot change, so no need to post it.
                                                       new ObjectLink[]{}
                                                       );

                return Ok();
                
            }
            catch(KeepException kex)
            {
                // Both catch blocks answer 400. The Error field holds the KeepException code or,
                // for other exceptions, the exception type name.
                return this.StatusCodeWithContent(HttpStatusCode.BadRequest, new ErrorResponse{ Error=kex.Error.ToString(), Message = kex.Message });
            }
            catch(Exception ex)
            {
                return this.StatusCodeWithContent(HttpStatusCode.BadRequest, new ErrorResponse{ Error=ex.GetType().Name, Message = ex.Message });
            }    
        }


        [Route("resetpassword")]
        [HttpPut]
        public async Task<IHttpActionResult> ResetPassword([FromBody]ResetPasswordRequest resetPasswordRequest)
        {
            try
            {
                var repo = await Repository;

                // The person is looked up before the password changes so it can be linked to the
                // event and included in it. A user with no person still proceeds.
                var person = await repo.GetPersonForUserAsync(repo.CurrentUser.InFolderId.ToString(), repo.CurrentUser.Id.ToString());

                // Related links start with the user, under the relation "User". The person is
                // added under "Person" only when one exists.
                var relatedObjects = new List<ObjectLink>(){repo.CurrentUser.AsObjectLink("User")};
                
                if(person != null)
                {
                    relatedObjects.Add(person.AsObjectLink("Person"));
                }

                // Any password-policy failure surfaces here as a KeepException and ends the action
                // before an event is published.
                await repo.ChangeCurrentUserPasswordAsync(resetPasswordRequest.OldPassword, resetPasswordRequest.NewPassword);

                // Publishing has its own try, so a failure is only logged. The password has
                // already changed at this point, so the client still gets 200.
                try
                {
                await EventMessageController.PublishEventAsync(Mapper, 
                                                       repo,
                                                       MessageService, 
                                                       repo.CurrentUser.InFolderId.ToString(), 
                                                       WebApiAppKey, 
                                                       new Moniker{Namespace="KeepApiEvents", Nickname="PasswordChanged"}, 
                                                       DateTime.Now, 
                                                       ClientDeviceId,  
                                                       new {TargetPerson = person, TargetUser = repo.CurrentUser}.ToBsonDocument(), 
                                                       true, false, relatedObjects.ToArray()
                                                       );
                }
                catch(Exception ex)
                {
                    Log.Error(ex, "Unexpected error  Publishing event for Reset Password");
                }

                return Ok();
                
            }
            catch(KeepException ke)
            {
                if(ke.Error == KeepExceptionMessages.ObjectNotFound)
                    return NotFound();

                // These five policy-related codes give 409 with a fixed generic message. Any other
                // KeepException code gives 400, also with a fixed message, so the repository's own
                // text is not sent back. Exceptions other than KeepException are not caught in
                // this action.
                if(ke.Error == KeepExceptionMessages.IncorrectPassword
                    || ke.Error == KeepExceptionMessages.UserCannotChangePassword
                    || ke.Error == KeepExceptionMessages.PasswordDoesNotMeetMinimumLength
                    || ke.Error == KeepExceptionMessages.PasswordDoesNotMeetComplexityRule
                    || ke.Error == KeepExceptionMessages.PasswordRecentlyUsed)
                {
                    return this.StatusCodeWithContent(HttpStatusCode.Conflict, new ErrorResponse{ Error=ke.Error.ToString(), Message = "Unable to change password due to password policy" });
                }

                return this.StatusCodeWithContent(HttpStatusCode.BadRequest, new ErrorResponse{ Error=ke.Error.ToString(), Message = "Unable to change password due unexpected error" });
            }
   
        }


        [Route("tfa")]
        [HttpPost]
        public async Task<IHttpActionResult> ProcessTfaRequest([FromBody]TfaRequest tfaRequest)
        {
            // Dispatches on tfaRequest.Action. The person and the "TargetUser" link are fetched
            // for every action, before the branch is chosen.
            try{
            var repo = await Repository;
            var person = await repo.GetPersonForUserAsync(repo.CurrentUser.InFolderId.ToString(), repo.CurrentUser.Id.ToString());
            var relatedObjects = new List<ObjectLink>(){repo.CurrentUser.AsObjectLink("TargetUser")};
            
            if(tfaRequest.Action == TfaRequestActions.Generate)
            {
                // Generate needs a person with at least one Phone address whose Type is "Mobile".
                // Both checks run before GenerateTfaSecretAsync, so no secret is created when
                // either fails. A missing person gives 400; a missing mobile phone gives 409.
                if(person == null)
                {
                    return this.StatusCodeWithContent(HttpStatusCode.BadRequest, 
                                                        new {
                                                            Error="MissingPerson", 
                                                            Message="The currently logged in user, is not associated with a person"}
                                                            );
                }
                else if(person.Addresses.OfType<DomainModel.Phone>().FirstOrDefault(x => x.Type == "Mobile") == null)
                {
                    return this.StatusCodeWithContent(HttpStatusCode.Conflict, 
                                                        new {
                                                            Error="MissingMobilePhone", 
                                                            Message="Unable to send SMS two factor authentication messages without a Mobile phone number for the user"}
                                                            );
                    
                }
                // The current password from the request is passed to the repository. The person
                // link is added only after the secret has been generated, just before the
                // EnabledTFA event is published.
                await repo.GenerateTfaSecretAsync(tfaRequest.CurrentPassword);
                relatedObjects.Add(person.AsObjectLink("Person"));

                await EventMessageController.PublishEventAsync(Mapper, 
                                                       repo,
                                                       MessageService, 
                                                       repo.CurrentUser.InFolderId.ToString(), 
                                                       WebApiAppKey, 
                                                       new Moniker{Namespace="KeepApiEvents", Nickname="EnabledTFA"}, 
                                                       DateTime.Now, 
                                                       ClientDeviceId,  
                                                       new {TargetPerson = person, TargetUser = repo.CurrentUser}.ToBsonDocument(), 
                                                       true, false, relatedObjects.ToArray()
                                                       );
                return Ok();
            }
            else if(tfaRequest.Action == TfaRequestActions.Delete)
            {
                // Delete has no person check, so TargetPerson in the RemovedTFA event may be null,
                // and only the user link is attached.
                await repo.RemoveTfaSecretAsync(tfaRequest.CurrentPassword);

                await EventMessageController.PublishEventAsync(Mapper, 
                                                       repo,
                                                       MessageService, 
                                                       repo.CurrentUser.InFolderId.ToString(), 
                                                       WebApiAppKey, 
                                                       new Moniker{Namespace="KeepApiEvents", Nickname="RemovedTFA"}, 
                                                       DateTime.Now, 
                                                       ClientDeviceId,  
                                                       new {TargetPerson = person, TargetUser = repo.CurrentUser}.ToBsonDocument(), 
                                                       true, false, relatedObjects.ToArray()
                                                       );
                return Ok();
            }
            else if (tfaRequest.Action == TfaRequestActions.GenerateQrCode)
            {
                // A QR code can be drawn only when the current user already holds a non-empty
                // secret; otherwise the request gets 400.
                if(string.IsNullOrEmpty(repo.CurrentUser.EncodedSecret))
                {
                    return this.StatusCodeWithContent(HttpStatusCode.BadRequest, new {Error="MissingTFASecret", Message="Unable to generate QR Code, the current user does not have a TFA secret"});
                }

                // Configures a 230 by 230 pixel QR code with UTF-8 character set and ECI disabled.
                var qrCodeWriter = new ZXing.BarcodeWriter
                {
                    Format = ZXing.BarcodeFormat.QR_CODE,
                    Options = new ZXing.QrCode.QrCodeEncodingOptions
                    {
                        CharacterSet = "UTF-8",
                        DisableECI = true,
                        Width = 230,
                        Height = 230
                    }
                };
                // The otpauth totp URI puts the stored secret string, taken as ASCII bytes and
                // Base32-encoded, in the secret parameter. This is the form that authenticator
                // apps scan.
                var otpData = string.Format("otpauth://totp/Keep_by_lanmerel?secret={0}", new System.Text.Base32Encoder().Encode( System.Text.Encoding.ASCII.GetBytes(repo.CurrentUser.EncodedSecret) ));
                
                var img = qrCodeWriter.Write(otpData);
                // The PNG bytes are copied out with ToArray before the stream is disposed, so the
                // FileResult holds its own array.
                using(var mem = new System.IO.MemoryStream())
                {
                    img.Save(mem, System.Drawing.Imaging.ImageFormat.Png);
                    
                    return new FileResult("image/png", mem.ToArray());
                }
            }
            else if(tfaRequest.Action == TfaRequestActions.OneTimePasswordForTesting)
            {
                // Asks the repository for the current user's TFA passwords with an argument of 1.
                // The response is true or false, depending on whether the submitted one-time
                // password is among them.
                var oneTimePasswords = repo.GetTfaPasswordsForCurrentUser(1);
                return Ok(oneTimePasswords.Contains(tfaRequest.OneTimePassword));
            }
            else
            {
                // Any other action value gives 400, naming the value that was received.
                return this.StatusCodeWithContent(HttpStatusCode.BadRequest, new {Error="UnknownRequest", Message=$"Invalid request {tfaRequest.Action.ToString()}.  Valid values are 'Generate' and 'Delete'"});
            }

            }
            catch(KeepException ke)
            {
                // Only KeepException is mapped here, to 400 with its code and message.
                return this.StatusCodeWithContent(HttpStatusCode.BadRequest, new {Error=ke.Error.ToString(), Message=ke.Message});
            }

        }



        [Route("encrypt")]
        [HttpPost]
        public async Task<IHttpActionResult> EncryptData([FromBody]byte[] data)
        {
            try
            {
                var repo = await Repository;
                // The repository encrypts the request body for the current user, and the result
                // becomes the 200 body. Encrypt and decrypt are the only actions in this
                // controller that answer 500, which they do for exceptions other than
                // KeepException.
                var encrypted = await repo.EncryptForUser(data);

                return Ok(encrypted);

            }
            catch(KeepException ke)
            {
                return this.StatusCodeWithContent(HttpStatusCode.BadRequest, new {Error=ke.Error.ToString(), Message=ke.Message});
            }
            catch(Exception ex)
            {
                return this.StatusCodeWithContent(HttpStatusCode.InternalServerError, new {Error=ex.GetType().Name, Message=ex.Message});
            }    
        }



        [Route("decrypt")]
        [HttpPost]
        public async Task<IHttpActionResult> DecryptData([FromBody]byte[] data)
        {
            try
            {
                var repo = await Repository;
                // Mirrors EncryptData: the body is decrypted for the current user, with the same
                // mapping of KeepException to 400 and other exceptions to 500.
                var decrypted = await repo.DecryptForUser(data);

                return Ok(decrypted);

            }
            catch(KeepException ke)
            {
                return this.StatusCodeWithContent(HttpStatusCode.BadRequest, new {Error=ke.Error.ToString(), Message=ke.Message});
            }
            catch(Exception ex)
            {
                return this.StatusCodeWithContent(HttpStatusCode.InternalServerError, new {Error=ex.GetType().Name, Message=ex.Message});
            }    
        }
    }
}
