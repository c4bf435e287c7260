/*
 * Notification alarm action with flags for email, for SMS and for taking the recipient from the
 * event.
 */
using System;

namespace Lanmerel.Keep.WebApi.Model
{
    public class NotificationActionInfo : AlarmActionInfo
    {
        public Boolean RecipientFromEvent { get; set; }

        public Boolean SendEmail { get; set; }

        public Boolean SendSms { get; set; }
    }
}
