/*
 * Message type that adds nothing of its own beyond the inherited ScpId.
 */
namespace Lanmerel.Keep.Dorvevia.Messages
{
    public class StructureStatus : Message
    {
    }
}
