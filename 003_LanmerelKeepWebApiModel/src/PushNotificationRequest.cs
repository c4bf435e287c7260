namespace Lanmerel.Keep.WebApi.Model
{
    /// <summary>
    /// A message to send to people, as text or from a message template.
    /// </summary>
    public class PushNotificationRequest
    {
        public PushNotificationTypes PushNotificationType { get; set; }
        public string Subject { get; set; }
        public string Message { get; set; }
        public string MessageTemplateKey { get; set; }
        public string[] RecipientKeys { get; set; }
        public string[] EventRecipientKeys { get; set; }
        public MetadataItem Metadata { get; set; }
        public ObjectLinkItem[] ObjectLinks { get; set; }
    }

    public enum PushNotificationTypes
    {
        Email,
        Sms,
        MobilePush,
        // Values the client (005) uses that the server's enum lacks.
        LanmerelOne,
        // Names other parts of the product use for these values.
        SMS = Sms,
        Mobile = MobilePush
    }
}
