/*
 * Declares an asynchronous push-notification sender returning a success flag and ErrorResponse;
 * callers supply a callback taking outcome, person and message template.
 */
using System;
using System.Threading.Tasks;
using Lanmerel.Keep.DomainModel;
using Lanmerel.Keep.WebApi.Model;

namespace Lanmerel.Keep.WebApi
{
    public interface ISendMessage
    {
        Task<Tuple<bool, ErrorResponse>> SendMessage(IRepository repo, PushNotificationRequest request, Func<PushNotificationOutcome,Person,MessageTemplate,Task> publishEventCallback);
    }
}
