/*
 * Shared controller base adding active ports, a card-number flag and optional, polymorphic
 * destination dispatch settings.
 */
namespace Lanmerel.Keep.WebApi.Model
{
    public class DorveviaControllerInfo : ControllerInfo
    {
        public ActivePortItem[]? ActivePorts { get; set; }
        public bool EnableLargeEncodedCardNumber { get; set; }

        [GeneratorOptional]
        public DestinationDispatchSettings? DestinationDispatchSettings { get; set; }
    }


}
