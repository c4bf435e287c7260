namespace Lanmerel.Keep.WebApi.Model
{
    /// <summary>
    /// A message posted to a person's mobile app.
    /// </summary>
    public class SendMobileMessageRequest
    {
    }
}
