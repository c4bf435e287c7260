/*
 * Contract for an action identified by a settable Key and run through Invoke.
 */
namespace Lanmerel.Keep.Dorvevia.Monitor
{
    public interface IIntervalAction
    {
        void Invoke();
        string Key { get; set; }
    }
}
