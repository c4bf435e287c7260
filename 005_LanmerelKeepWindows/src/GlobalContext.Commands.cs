using System.Linq;
using System.Threading.Tasks;
using Lanmerel.Keep.WebApi.Model;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// Checks made before a command is published to a controller.
    /// </summary>
    public static partial class GlobalContext
    {
        /// <summary>
        /// A command may go to a controller that exists and is not disabled; for a reader, its
        /// connected controller is checked. A refused target is refused without a message.
        /// </summary>
        public static async Task<bool> IsValidTarget(ControllerInfo controller, DownstreamInfo downstream = null, DorveviaReaderInfo reader = null)
        {
            if (controller == null && reader != null)
                controller = (await Client.GetConnectedObjectsAsync(reader, "Controller")).OfType<ControllerInfo>().SingleOrDefault();
            return controller != null && !controller.IsDisabled;
        }
    }
}
