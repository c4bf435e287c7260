/*
 * Extends the shared controller model with an optional, nullable array of active port entries.
 */
namespace Lanmerel.Keep.WebApi.Model
{
    public class AcreControllerInfo : ControllerInfo
    {
        public ActivePortItem[]? ActivePorts { get; set; }
    }
}
