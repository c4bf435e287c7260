using System;

namespace Lanmerel.Keep.DomainModel
{
    /// <summary>
    /// Nullable delays and hold time leave room for unset; LatchMode, Debounce and Behaviour
    /// default to 0.
    /// </summary>
    public class DorveviaInput : DorveviaPeripheral
    {
        public int LatchMode { get; set; }

        /// <summary>
        /// Gets or sets the entry delay.
        /// </summary>
        /// <value>The entry delay.</value>
        public int? EntryDelay { get; set; }

        /// <summary>
        /// Gets or sets the exit delay.
        /// </summary>
        /// <value>The exit delay.</value>
        public int? ExitDelay { get; set; }

        /// <summary>
        /// Gets or sets the debounce.
        /// </summary>
        /// <value>The debounce.</value>
        public int Debounce { get; set; }

        /// <summary>
        /// Gets or sets the behaviour.
        /// </summary>
        /// <value>The behaviour.</value>
        public int Behaviour { get; set; }

        /// <summary>
        /// Gets or sets the hold time.
        /// </summary>
        /// <value>The hold time.</value>
        public int? HoldTime { get; set; }

        /// <summary>
        /// Non-nullable, so a newly created input is enabled unless set.
        /// </summary>
        public bool IsDisabled { get; set; }

        /// <summary>
        /// Returns DorveviaInput even for subclasses, so they share the input limits of a board.
        /// </summary>
        public override Type GetPeripheralType()
        {
            return typeof(DorveviaInput);
        }
    }

}
