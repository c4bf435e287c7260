namespace SCPWrap
{
    /// <summary>
    /// Access database download (command 1105) settings.
    /// </summary>
    public class DatabaseDownload
    {
        /// <summary>
        /// Which part of the controller's access database a download is meant for.
        /// </summary>
        public enum IntendedModule
        {
            All = 0,

            AccessLevelOnly = 1
        }
    }
}
