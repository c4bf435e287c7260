using System.Collections.Generic;

namespace Lanmerel.Keep.Windows {
    /// <summary>
    /// This command is used for the OSDP Passthrough command UI to File -> Devices
    /// </summary>
    public class PassthroughCommand {

        /// <summary>
        /// The descriptive name of the command.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// The list of OsdpPassthroughCommands that are used to make up this command.
        /// </summary>
        public List<OsdpPassthroughCommand> Commands { get; set; }
    }
}
