/*
 * Wraps one received event message data object from the web API model.
 */
namespace Lanmerel.Keep.Windows
{
    public class EventMessageReceived
    {
        public Lanmerel.Keep.WebApi.Model.EventMessageData Data { get; set; }
    }
}
