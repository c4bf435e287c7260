/*
 * Sends notifications through AWS: email through Simple Email Service, and SMS or mobile push
 * through Simple Notification Service. SendMessage checks the request and works out the message
 * body, either from inline text or from a stored template, with a stored template file as a
 * fallback. It then gathers extra placeholder data and expands recipients into people. For each
 * person it calls PushNotificationToPersonAsync and passes the outcome to an optional callback.
 * One service client is created per call, shared by every send, and disposed when the call ends.
 */
namespace Lanmerel.Keep.WebApi
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net;
    using System.Text;
    using System.Threading.Tasks;

    using Amazon.Rekognition;
    using Amazon.Rekognition.Model;
    using Amazon.Runtime;
    using Amazon.S3;
    using Amazon.S3.Model;
    using Amazon.SimpleEmail;
    using Amazon.SimpleEmail.Model;
    using Amazon.SimpleNotificationService;
    using Amazon.SimpleNotificationService.Model;

    using Newtonsoft.Json;

    using MongoDB.Bson;
    using Flurl;
    using Flurl.Http;
    using Serilog;

    using Lanmerel.Keep.WebApi.Model;
    using Lanmerel.Keep.DomainModel;

    /// <summary>
    /// Pairs with SendMessageBase; only the AWS-specific sending and content resolution live here.
    /// </summary>
    public class AwsSendMessage : SendMessageBase
    {
        /// <summary>
        /// Returns (true, null) once every recipient has been attempted, or (false, error) for a
        /// rejected request or an unexpected exception. Failures for a single person do not change
        /// the returned tuple; they reach the caller only through publishEventCallback.
        /// </summary>
        public override async Task<Tuple<bool, ErrorResponse>> SendMessage(IRepository repo, PushNotificationRequest request, Func<PushNotificationOutcome, Person, MessageTemplate, Task> publishEventCallback)
        {
            try
            {
                // Any type other than Sms and MobilePush gets the email client.
                // PushNotificationToPersonAsync relies on this pairing to choose its branch.
                AmazonServiceClient serviceClient;
                if (request.PushNotificationType != PushNotificationTypes.Sms 
                    && request.PushNotificationType != PushNotificationTypes.MobilePush)
                {
                    serviceClient = new AmazonSimpleEmailServiceClient();
                }
                else // SMS + Mobile Push
                {
                    serviceClient = new AmazonSimpleNotificationServiceClient();
                }
                // Disposing here releases the client after the last per-person send, including on
                // early returns.
                using (serviceClient)
                {
                    string message = null;
                    string messageSubject = null;
                    MessageTemplate template = null;

                    // A request needs at least one content source; with neither, nothing could be
                    // sent.
                    if (string.IsNullOrEmpty(request.MessageTemplateKey) && string.IsNullOrEmpty(request.Message))
                    {
                        return Tuple.Create<bool, ErrorResponse>(
                            false,
                            new ErrorResponse()
                            {
                                Error = "MissingMessage",
                                Message = "Both Message and MessageTemplateKey are null"
                            });
                    }

                    // Inline text is only a provisional choice. If a template key is also present,
                    // the template block below overwrites both message and subject.
                    if (string.IsNullOrEmpty(request.MessageTemplateKey) && !string.IsNullOrEmpty(request.Message))
                    {
                        message = request.Message;
                        messageSubject = request.Subject;
                    }

                    if ((request.EventRecipientKeys == null || !request.EventRecipientKeys.Any()) 
                        && (request.RecipientKeys == null || !request.RecipientKeys.Any()))
                    {
                        return Tuple.Create<bool, ErrorResponse>(
                            false,
                            new ErrorResponse()
                            {
                                Error = "MissingRecipient",
                                Message = "Both EventRecipientKeys and RecipientKeys are null or empty"
                            });
                    }

                    // Template content replaces any inline message. A template is read with "Read"
                    // access, so a missing or forbidden template throws and ends in the outer
                    // catch.
                    if (request.MessageTemplateKey != null)
                    {
                        template = await repo.SingleByIdAsync<MessageTemplate>(request.MessageTemplateKey.AsObjectId(), "Read");
                        // An empty Template string means the body lives in a stored file and is
                        // treated as HTML, so SMS is refused before any file is loaded.
                        if (string.IsNullOrEmpty(template.Template) && request.PushNotificationType == PushNotificationTypes.Sms)
                        {
                            return Tuple.Create<bool, ErrorResponse>(
                                false,
                                new ErrorResponse()
                                {
                                    Error = "InvalidPushType",
                                    Message = "Unable to push HTML content via SMS"
                                });
                        }
                        message = template.Template;
                        messageSubject = template.SubjectLineTemplate;
                        // Fallback for file-based templates: the file stored under the "Email
                        // Template" category is read as UTF-8 text. SingleOrDefault throws if more
                        // than one such pointer exists, which the outer catch turns into an error
                        // response.
                        if (string.IsNullOrEmpty(template.Template))
                        {
                            var imgPointer = (await repo.GetImagePointersForObjectAsync(template.InFolderId.ToString(), template.Id.ToString()))
                                .SingleOrDefault(x => x.Category == "Email Template");
                            if (imgPointer != null)
                            {
                                byte[] templateFileBites = await repo.GetImageAsync(imgPointer.InFolderId.ToString(), imgPointer.Id.ToString());
                                message = Encoding.UTF8.GetString(templateFileBites);
                            }
                        }
                    }

                    // Reached when a template has neither inline text nor a stored file, so there
                    // is no body to send.
                    if (string.IsNullOrEmpty(message))
                    {
                        return Tuple.Create<bool, ErrorResponse>(
                            false,
                            new ErrorResponse()
                            {
                                Error = "InvalidPushType",
                                Message = "Unable determine content to push"
                            });
                    }

                    // Both RecipientKeys and EventRecipientKeys are loaded, and each produces sends.
                    var recipients = await GetRecipientsAsync(repo, request);

                    // Extra named BSON elements are appended to each person's document, so
                    // placeholders can refer to request metadata and linked objects as well as the
                    // person's own fields.
                    var additionalContent = new List<BsonElement>();
                    // Metadata is added under its Application name only when Values parses as a
                    // BSON document; otherwise it is silently skipped.
                    if (request.Metadata != null && BsonDocument.TryParse(request.Metadata.Values, out BsonDocument metadataValues))
                    {
                        additionalContent.Add(new BsonElement(request.Metadata.Application, metadataValues));
                    }
                    // Each linked object is nested under its Relation name. An object that cannot
                    // be read is logged and left out, and the remaining links are still processed.
                    if (request.ObjectLinks != null)
                    {
                        foreach (var item in request.ObjectLinks)
                        {
                            try
                            {
                                var obj = await repo.SingleByIdAsync<KeepObject>(item.LinkedObjectKey.AsObjectId(), "Read");
                                additionalContent.Add(new BsonElement(item.Relation, obj.ToBsonDocument()));
                            }
                            catch (Exception ex) // no error if child object is broken
                            {
                                Log.Error(ex, "Unable to read related object for Push Notification Request");
                            }
                        }
                    }
                    

                    // Recipients may be people or access levels; an access level is expanded to
                    // its members. Any other recipient type is ignored.
                    foreach (var publishTo in recipients)
                    {
                        if (publishTo is Person person)
                        {
                            // Placeholders are filled from the person's document plus
                            // additionalContent, so each recipient gets their own text.
                            var personDoc = person.ToBsonDocument();
                            personDoc.AddRange(additionalContent);
                            string parsedMsg = message == null ? request.Message : message.ReplacePlaceholders(personDoc);
                            string parsedSubj = messageSubject?.ReplacePlaceholders(personDoc);
                            var perOutcome = await PushNotificationToPersonAsync(repo, serviceClient, request.PushNotificationType, person, parsedMsg, parsedSubj);
                            // The callback receives the template, which is null when inline text
                            // was used.
                            if (publishEventCallback != null)
                                await publishEventCallback(perOutcome, person, template);
                        }
                        else if (publishTo is AccessLevel accessLevel)
                        {
                            // The same person can be reached through several access levels, or
                            // both directly and through one; no de-duplication happens here, so
                            // they are sent to once per route.
                            var people = await repo.GetPeopleForAccessLevelAsync(accessLevel.InFolderId.ToString(), accessLevel.Id.ToString());
                            foreach (var member in people)
                            {
                                var personDoc = member.ToBsonDocument();
                                personDoc.AddRange(additionalContent);
                                string parsedMsg = message == null ? request.Message : message.ReplacePlaceholders(personDoc);
                                string parsedSubj = messageSubject?.ReplacePlaceholders(personDoc);
                                var perOutcome = await PushNotificationToPersonAsync(repo, serviceClient, request.PushNotificationType, member, parsedMsg, parsedSubj);
                                if (publishEventCallback != null)
                                    await publishEventCallback(perOutcome, member, template);
                            }
                        }
                    }
                    // Success here means all recipients were attempted, not that every send
                    // succeeded.
                    return Tuple.Create<bool, ErrorResponse>(
                        true, null);
                }
            }
            catch (Exception ex)
            {
                // The whole request is logged, and the exception is converted by the explicit
                // ErrorResponse cast.
                Log.Error(ex, "Unexpected error publishing Notification {@notification}", request);
                return Tuple.Create<bool, ErrorResponse>(
                    false,
                    (ErrorResponse)ex);
            }
        }

        /// <summary>
        /// The branch is chosen by both the push type and the runtime client type. A pairing that
        /// matches no branch, such as SMS with no eligible phones, falls through to the final
        /// success result.
        /// </summary>
        static async Task<PushNotificationOutcome> PushNotificationToPersonAsync(
            IRepository repo,
            AmazonServiceClient serviceClient,
            PushNotificationTypes pushType,
            Person person,
            string message,
            string subject = null)
        {
            // The default subject is only used by the email branch; SNS requests carry no subject.
            subject = subject ?? "Notification from Keep";

            if (pushType == PushNotificationTypes.Sms && serviceClient is AmazonSimpleNotificationServiceClient snsClient)
            {
                // Only public numbers typed "Mobile" or "Cell" are eligible. When none exist, the
                // code skips to the later checks and ends up returning success.
                var phones = person?.Addresses.OfType<Phone>().Where(x => x.IsPrivate == false && (x.Type == "Mobile" || x.Type == "Cell")).Select(x => x.Number).ToList();
                if (phones != null && phones.Any())
                {
                    // Distinct stops a number listed twice from receiving the message twice. The
                    // first non-OK response ends the loop, so the remaining numbers are not tried.
                    foreach (var phone in phones.Distinct())
                    {
                        var response = await snsClient.PublishAsync(new PublishRequest()
                        {
                            Message = message,
                            PhoneNumber = phone
                        });
                        if (response.HttpStatusCode != HttpStatusCode.OK)
                        {
                            Log.Error("{instance} Unexpected response from calling snsClient.PublishAsync. {statusCode}. {@meta}", repo.CurrentInstance?.CommonName, response.HttpStatusCode, response.ResponseMetadata);
                            return new PushNotificationOutcome(false)
                            {
                                ErrorMessaage = $"Failed to publish message to phone number {phone}.  HttpStatusCode: {response.HttpStatusCode} returned from SNS Service"
                            };
                        }
                    }
                    return new PushNotificationOutcome(true);
                }
            }

            // Every endpoint is attempted even after a failure. success only records whether any
            // attempt failed, and a person with no endpoints counts as success.
            if (pushType == PushNotificationTypes.MobilePush && serviceClient is AmazonSimpleNotificationServiceClient snsClient2)
            {
                var endPoints = await repo.GetMobilePlatformEndpointsForPerson(person);
                bool success = true;
                foreach(var endpoint in endPoints)
                {
                    // The request is declared outside try so the catch can log it. It is still
                    // null if serialization failed.
                    PublishRequest publishRequest = null;
                    try
                    {
                        // SNS requires each platform's value to be its own serialized JSON string,
                        // so the payload is serialized twice. With MessageStructure "json", SNS
                        // delivers the matching platform entry to each endpoint.
                        var parsedMessagejsonPayload = JsonConvert.SerializeObject(new
                        {
                            APNS = JsonConvert.SerializeObject(new
                            {
                                aps = new
                                {
                                    alert = message,
                                    sound = "default"
                                }
                            }),
                            APNS_SANDBOX = JsonConvert.SerializeObject(new
                            {
                                aps = new
                                {
                                    alert = message,
                                    sound = 1,
                                    badge = "default"
                                }
                            }),
                            GCM = JsonConvert.SerializeObject(new
                            {
                                data = new
                                {
                                    title = message,
                                    message = message
                                }
                            })
                        });
                        publishRequest = new PublishRequest()
                        {
                            Message = parsedMessagejsonPayload,
                            MessageStructure = "json",
                            TargetArn = endpoint.AmazonResourceName
                        };
                        var publishResponse = await snsClient2.PublishAsync(publishRequest);
                        if (publishResponse.HttpStatusCode != HttpStatusCode.OK)
                        {
                            Log.Error("{instance} Unexpected response from calling snsClient.PublishAsync. {statusCode}. {@meta}", repo.CurrentInstance?.CommonName, publishResponse.HttpStatusCode, publishResponse.ResponseMetadata);
                            success = false;
                        }
                    }
                    catch(Exception ex)
                    {
                        Log.Error(ex, "{instance} Failed to publish message {@publishRequest}", repo.CurrentInstance?.CommonName, publishRequest);
                        success = false;
                    }
                    
                }
                return new PushNotificationOutcome(success);
            }

            // All of the person's public email addresses go as one request with one To list, so
            // the outcome covers them together.
            if (serviceClient is AmazonSimpleEmailServiceClient sesClient)
            {
                var emails = person.Addresses.OfType<EmailAddress>().Where(x => x.IsPrivate == false).Select(x => x.MailTo).ToList();
                // The request is declared outside try so the catch can log what was being sent.
                SendEmailRequest sendRequest = null;
                try
                {
                    sendRequest = new SendEmailRequest()
                    {
                        Source = "no-reply@lanmerel.example",
                        Destination = new Destination()
                        {
                            ToAddresses = emails
                        },
                        Message = new Message()
                        {
                            Subject = new Content(subject),
                            Body = new Body()
                            {
                                Html = new Content(message)
                            }
                        }
                    };
                    var sendResponse = await sesClient.SendEmailAsync(sendRequest);
                    // A non-OK status or an exception gives a failure outcome that lists the
                    // target addresses; only the exception path attaches the exception.
                    if (sendResponse.HttpStatusCode != HttpStatusCode.OK)
                    {
                        Log.Error("Unexpected response from calling snsClient.PublishAsync. {statusCode}. {@meta}", sendResponse.HttpStatusCode, sendResponse.ResponseMetadata);
                        return new PushNotificationOutcome(false)
                        {
                            ErrorMessaage = $"Failed to send message to {string.Join(", ", emails)}"
                        };
                    }
                }
                catch(Exception ex)
                {
                    Log.Error(ex, "{instance} Failed to send email to {@sendRequest}", repo.CurrentInstance?.CommonName, sendRequest);
                    return new PushNotificationOutcome(false)
                    {
                        ErrorMessaage = $"Failed to send message to {string.Join(", ", emails)}",
                        Exception = ex
                    };
                }
            }
            // Reached after a successful email, after SMS with no eligible phones, or when type
            // and client do not match any branch.
            return new PushNotificationOutcome(true);
        }
    }
}
