/*
 * Empty Message subclass; only its runtime type distinguishes it.
 */
namespace Lanmerel.Keep.Dorvevia.Messages
{
    public class TriggerVariable : Message
    {
    }
}
