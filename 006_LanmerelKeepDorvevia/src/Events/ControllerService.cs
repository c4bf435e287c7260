using Dorvevia.ScpdNet.Wrapper;
using Newtonsoft.Json;

namespace Lanmerel.Keep.Dorvevia.Events
{
    /// <summary>
    /// Process-wide shared state: static properties are seen by every caller, with no locking in
    /// this class.
    /// </summary>
    internal static class ControllerService
    {
        public static bool ReportBackLog { get; set; }
        public static SCPConfig Config { get; set; }

        /// <summary>
        /// Driver service commands (no payload).
        /// </summary>
        public enum Cmd : short
        {
            /// <summary>
            /// Stops the driver: channels close and controllers are let go.
            /// </summary>
            SVC_STOP = 15
        }

        /// <summary>
        /// Ensures Config is never null before first use unless a caller later assigns null.
        /// </summary>
        static ControllerService()
        {
            Config = new SCPConfig();
        }
    }
}
