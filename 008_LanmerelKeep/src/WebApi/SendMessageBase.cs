using System;
using System.Threading.Tasks;
using Lanmerel.Keep.DomainModel;
using Lanmerel.Keep.WebApi.Model;

namespace Lanmerel.Keep.WebApi
{
    public abstract class SendMessageBase : ISendMessage
    {
        /// <summary>
        /// The callback receives each outcome with its person and template; the tuple holds success
        /// and an error response.
        /// </summary>
        public abstract Task<Tuple<bool, ErrorResponse>> SendMessage(IRepository repo, PushNotificationRequest request,
            Func<PushNotificationOutcome, Person, MessageTemplate, Task> publishEventCallback);
    }
}
