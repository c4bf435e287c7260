/*
 * Nests a three-valued enum inside the partial StateMachine class.
 */
namespace Lanmerel.Keep.Dorvevia
{
    public partial class StateMachine
    {
        /// <summary>
        /// None is first, so it is the default value (zero).
        /// </summary>
        public enum RebuildModes { None, Preparing, Sending }

    }
}
