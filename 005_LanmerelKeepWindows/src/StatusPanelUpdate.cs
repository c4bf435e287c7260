namespace Lanmerel.Keep.Windows {
    /// <summary>
    /// A class to update the Status Panel in the application.
    /// This class is used to update the Status Panel in the application.
    /// </summary>
    public class StatusPanelUpdate {

        /// <summary>
        /// The message to be displayed as a StatusPanel update
        /// </summary>
        public string Message { get; set; }
    }
}
