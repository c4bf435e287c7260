/*
 * Adds an integer heartbeat frequency to the shared controller model.
 */
namespace Lanmerel.Keep.WebApi.Model
{
    public class iStarControllerInfo : ControllerInfo
    {
        public int HeartbeatFrequency { get; set; }
    }
}
