/*
 * Base class for message senders. Subclasses implement SendMessage, which receives the repository,
 * the request, and a callback that takes an outcome, a person and a template. SendMessage returns
 * a success flag with an optional error. The shared helper collects recipient objects from both
 * key lists of the request.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Lanmerel.Keep.DomainModel;
using Lanmerel.Keep.WebApi.Model;

namespace Lanmerel.Keep.WebApi
{
    public abstract class SendMessageBase : ISendMessage
    {
        public abstract Task<Tuple<bool, ErrorResponse>> SendMessage(IRepository repo, PushNotificationRequest request,
            Func<PushNotificationOutcome, Person, MessageTemplate, Task> publishEventCallback);

        /// <summary>
        /// The objects that the request's RecipientKeys and then its EventRecipientKeys name; a null or empty
        /// list of keys loads nothing.
        /// </summary>
        protected static async Task<List<KeepObject>> GetRecipientsAsync(IRepository repo, PushNotificationRequest request)
        {
            var recipients = new List<KeepObject>();
            // Direct keys load first, then event keys. The results are concatenated without
            // removing duplicates, so a key in both lists can appear twice.
            if (request.RecipientKeys != null && request.RecipientKeys.Any())
                recipients.AddRange(await repo.GetSetByIdsAsync<KeepObject>(request.RecipientKeys));
            if (request.EventRecipientKeys != null && request.EventRecipientKeys.Any())
                recipients.AddRange(await repo.GetSetByIdsAsync<KeepObject>(request.EventRecipientKeys));
            return recipients;
        }
    }
}
