/*
 * Sends email notifications through an SMTP server for a push request. SendMessage accepts only
 * the Email type, loads the stored SMTP settings and checks that the request has message content
 * and recipients. It takes the body and subject from the request text, from a stored template, or
 * from an image attached to that template. It then gathers extra metadata and expands each
 * recipient into people: a Person directly, or an AccessLevel into its members. Placeholders are
 * filled for each person, PushNotificationToPersonAsync is called once per person, and each
 * outcome goes to the optional callback.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using MongoDB.Bson;
using MongoDB.Bson.Serialization.IdGenerators;
using Lanmerel.Keep.DomainModel;
using Serilog;
using Lanmerel.Keep.WebApi.Model;
using MongoDB.Bson.Serialization;
using MailKit.Net.Smtp;
using MimeKit;
using MongoDB.Bson.Serialization.Serializers;
using Microsoft.AspNet.SignalR;

namespace Lanmerel.Keep.WebApi {
    /// <summary>
    /// This class deals with sending messages through an SMTP Server.
    /// </summary>
    public class LocalSendMessage : SendMessageBase {

        /// <summary>
        /// overrides the base class
        /// </summary>
        public override async Task<Tuple<bool, ErrorResponse>> SendMessage(IRepository repo,
                                                                           PushNotificationRequest request,
                                                                           Func<PushNotificationOutcome, Person, MessageTemplate, Task> publishEventCallback) {

            // Stays null unless the Email case below loads settings; every other push type returns
            // Unsupported before this value is read.
            Lanmerel.Keep.DomainModel.SmtpSettings settings = null;
            switch (request.PushNotificationType) {
                case PushNotificationTypes.Email:
                    // The null check below returns a ConfigError result when no settings are
                    // stored.
                    settings = await repo.GetSmtpSettings(false);
                    break;
                default:
                    return Tuple.Create<bool, ErrorResponse>(false, new ErrorResponse {
                        Error = "Unsupported",
                        Message = string.Format("Sending messages via {0} is not supported for this installation type",
                                                request.PushNotificationType)
                    });
            }

            if (settings == null) {
                return Tuple.Create<bool, ErrorResponse>(false, new ErrorResponse {
                    Error = "ConfigError",
                    Message = "Unable to find Smtp Settings"
                });
            }
            // From here, any exception is caught below and turned into a failed result, including
            // SMTP connect or authentication errors raised by PushNotificationToPersonAsync, so
            // one such error stops all remaining sends.
            try {
                string renderedMessage = null;
                string subject = null;
                MessageTemplate template = null;
                // Checks run in a fixed order: a request with neither content nor recipients is
                // reported as MissingMessage, not MissingRecipient.
                if (string.IsNullOrEmpty(request.MessageTemplateKey) && string.IsNullOrEmpty(request.Message)) {
                    return Tuple.Create<bool, ErrorResponse>(false, new ErrorResponse {
                        Error = "MissingMessage",
                        Message = "Both Message and MessageTemplateKey are null"
                    });
                }
                // Request text is used only when no template key is given; a null Subject here
                // later falls back to the default subject.
                if (string.IsNullOrEmpty(request.MessageTemplateKey) && !string.IsNullOrEmpty(request.Message)) {
                    renderedMessage = request.Message;
                    subject = request.Subject;
                }
                if ((request.EventRecipientKeys == null || !request.EventRecipientKeys.Any()) &&
                    (request.RecipientKeys == null || !request.RecipientKeys.Any())) {
                    return Tuple.Create<bool, ErrorResponse>(false, new ErrorResponse {
                        Error = "MissingRecipient",
                        Message = "Both EventRecipientKeys and RecipientKeys are null or empty"
                    });
                }
                // When a template key is present, the template's Template and SubjectLineTemplate
                // replace any Message and Subject sent with the request.
                if (request.MessageTemplateKey != null) {
                    template = await repo.SingleByIdAsync<MessageTemplate>(request.MessageTemplateKey.AsObjectId(), "Read");
                    renderedMessage = template.Template;
                    subject = template.SubjectLineTemplate;
                }
                // Fallback for a template whose Template text is empty: the body is read from an
                // attached image in the 'Email Template' category and decoded as UTF-8.
                if (string.IsNullOrEmpty(renderedMessage)) {
                    if ((template != null) && string.IsNullOrEmpty(template.Template)) {
                        var images = await repo.GetImagePointersForObjectAsync(template.InFolderId.ToString(), template.Id.ToString());
                        // SingleOrDefault throws if more than one image has this category; the
                        // outer handler turns that into a failed result.
                        var image = images.SingleOrDefault(x => x.Category == "Email Template");
                        if (image != null) {
                            byte[] renderedBytes = await repo.GetImageAsync(image.InFolderId.ToString(), image.Id.ToString());
                            string renderedString = Encoding.UTF8.GetString(renderedBytes);
                            renderedMessage = renderedString;
                        }
                    }
                    // If content is still empty, for example when there is no matching image or
                    // the image is empty, the request fails with InvalidPushType and nothing is
                    // sent.
                    if (string.IsNullOrEmpty(renderedMessage)) {
                        return Tuple.Create<bool, ErrorResponse>(false, new ErrorResponse {
                            Error = "InvalidPushType",
                            Message = "Unable determine content to push"
                        });
                    }
                }

                // Both RecipientKeys and EventRecipientKeys are loaded, and each produces sends.
                var eventRecipients = await GetRecipientsAsync(repo, request);
                // Elements here are appended to each person's document, so placeholders can reach
                // the parsed metadata under the application name and each linked object under its
                // relation name.
                var extraMetaData = new List<BsonElement>();
                BsonDocument parsedAppMeta;
                // Metadata whose Values is not a valid BSON document is skipped without failing
                // the request.
                if (request.Metadata != null && BsonDocument.TryParse(request.Metadata.Values, out parsedAppMeta)) {
                    extraMetaData.Add(new BsonElement(request.Metadata.Application, parsedAppMeta));
                }
                if (request.ObjectLinks != null) {
                    foreach (ObjectLinkItem links in request.ObjectLinks) {
                        // Each linked object is read on its own; a failed read is logged, and only
                        // that link's data is missing from the placeholders.
                        try {
                            var linkedObject = await repo.SingleByIdAsync<KeepObject>(links.LinkedObjectKey.AsObjectId(),
                                                                                      "Read");
                            extraMetaData.Add(new BsonElement(links.Relation, linkedObject.ToBsonDocument()));
                        } catch (Exception ex) {
                            Log.Error(ex, "Unable to read related object for Push Notification Request");
                        }

                    }
                }
                // Recipients that are neither a Person nor an AccessLevel produce no send and no
                // callback.
                foreach (KeepObject recipient in eventRecipients) {
                    Person person = recipient as Person;
                    if (person != null) {
                        // Person fields come first and the extra metadata is appended after them,
                        // so the body can refer to both, for example the person's name and a
                        // linked object's fields.
                        var personMetaData = person.ToBsonDocument();
                        personMetaData.AddRange(extraMetaData);
                        string msg = renderedMessage == null ? request.Message :
                                renderedMessage.ReplacePlaceholders(personMetaData, null); //Placeholders with info and link data
                        string mSubject = subject?.ReplacePlaceholders(person.ToBsonDocument(), null);// Subject gets no info data;

                        var result = await PushNotificationToPersonAsync(repo, settings, request.PushNotificationType, person, msg, mSubject);
                        if (publishEventCallback != null) {
                            await publishEventCallback(result, person, template);
                        }
                    } else {
                        AccessLevel level = recipient as AccessLevel;

                        if (level != null) {
                            // An AccessLevel expands to its people, and each one gets the same
                            // rendering and send as a direct Person recipient; there is no
                            // de-duplication, so a person listed directly and also through a level
                            // is sent the message twice.
                            var people = await repo.GetPeopleForAccessLevelAsync(level.InFolderId.ToString(), level.Id.ToString());
                            foreach (Person p in people) {
                                var personMetaData = p.ToBsonDocument();
                                personMetaData.AddRange(extraMetaData);
                                string msg = renderedMessage == null ? request.Message :
                                        renderedMessage.ReplacePlaceholders(personMetaData, null); //Placeholders with info and link data
                                string mSubject = subject?.ReplacePlaceholders(p.ToBsonDocument(), null);// Subject gets no info data;
                                var result = await PushNotificationToPersonAsync(repo, settings, request.PushNotificationType, p, msg, mSubject);
                                if (publishEventCallback != null) {
                                    await publishEventCallback(result, p, template);
                                }
                            }
                        }
                    }
                }
                // True only means no exception escaped the loop; individual send failures are
                // reported only through the callback outcomes.
                return Tuple.Create<bool, ErrorResponse>(true, null);
            } catch (Exception ex) {
                Log.Error(ex, "Unexpected error publishing Notification {@notification}", request);
                // The exception becomes the ErrorResponse through a conversion that ErrorResponse
                // itself defines.
                return Tuple.Create<bool, ErrorResponse>(false, (ErrorResponse)ex);
            }
        }


        /// <summary>
        /// Opens a new SMTP connection on each call, authenticates when a username is set, and
        /// sends one HTML message to all of the person's non-private email addresses. Connect and
        /// authentication errors pass to the caller. Only a failure in the send itself becomes an
        /// unsuccessful outcome carrying the addresses and the exception. The pushType argument is
        /// not read.
        /// </summary>
        private static async Task<PushNotificationOutcome> PushNotificationToPersonAsync(IRepository repo,
                                                                                        Lanmerel.Keep.DomainModel.SmtpSettings settings,
                                                                                        PushNotificationTypes pushType,
                                                                                        Person person,
                                                                                        string message,
                                                                                        string subject = null) {

            // A null subject, such as one from a template without a subject line, gets this
            // default; an empty string is kept as is.
            if (subject == null) subject = "Notification from Keep";
            var client = new SmtpClient();
            // The stored numeric option is cast straight to MailKit's SecureSocketOptions, so
            // stored values must match that enum's values.
            await client.ConnectAsync(settings.SmtpHost, settings.Port, (MailKit.Security.SecureSocketOptions)settings.SecureSocketOptions);
            if (!string.IsNullOrEmpty(settings.Username)) {
                await client.AuthenticateAsync(settings.Username, settings.Password);
            }
            var mimeMessage = new MimeMessage();
            mimeMessage.From.Add(new MailboxAddress(settings.FromName, settings.FromAddress));
            // Private addresses are left out, and each remaining address uses the person's
            // CommonName as its display name.
            mimeMessage.To.AddRange(person.Addresses.OfType<EmailAddress>().Where(x => !x.IsPrivate).Select(x => new MailboxAddress(person.CommonName, x.MailTo)));
            mimeMessage.Subject = subject;
            var builder = new BodyBuilder();
            builder.HtmlBody = message;
            mimeMessage.Body = builder.ToMessageBody();
            // The same filtered addresses, kept as plain strings for the log entry and the error
            // text below.
            List<string> sendAddresses = new List<string>();
            sendAddresses.AddRange(person.Addresses.OfType<EmailAddress>()
                                            .Where(x => !x.IsPrivate)
                                            .Select(x => x.MailTo));

            PushNotificationOutcome result;
            try {
                await client.SendAsync(mimeMessage);
                result = new PushNotificationOutcome(true);
            } catch (Exception ex) {
                Log.Error(ex, "{instance} Failed to send email to {@sendRequest}", repo.CurrentInstance?.CommonName, sendAddresses);
                result = new PushNotificationOutcome(false);
                // With two addresses, the text lists both of them, separated by a comma and a
                // space, after the fixed prefix.
                result.ErrorMessaage = $"Failed to send message to {string.Join(", ", sendAddresses)}";
                result.Exception = ex;
            }
            return result;
        }
    }
}
