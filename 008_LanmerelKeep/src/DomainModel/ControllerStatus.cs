namespace Lanmerel.Keep.DomainModel
{
    /// <summary>
    /// Each flag is nullable; null means the state has not been reported rather than false.
    /// </summary>
    public class ControllerStatus
    {
        public bool? IsTampered { get; set; }
        public bool? IsFaulted { get; set; }
        public bool? IsBatteryLow { get; set; }
        public bool? IsOnline { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="ControllerStatus"
        /// /> is updating.
        ///     I.E. It has no knowledge of its true "current" status.
        /// </summary>
        /// <value><c>true</c> if is updating; otherwise, <c>false</c>.</value>
        public bool? IsUpdating { get; set; }
    }
}
