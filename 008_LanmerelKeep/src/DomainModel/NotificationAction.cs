/*
 * Alarm action that adds three flags: RecipientFromEvent, SendEmail and SendSms.
 */
namespace Lanmerel.Keep.DomainModel
{
    public class NotificationAction : AlarmAction
    {
        public bool RecipientFromEvent { get; set; }
        public bool SendEmail { get; set; }
        public bool SendSms { get; set; }
    }
}
