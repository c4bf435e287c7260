/*
 * Wraps a camera as a row of the cameras list and adds nothing of its own.
 */
using Lanmerel.Keep.WebApi.Model;

namespace Lanmerel.Keep.Windows
{
    public class CameraListItemViewModel : InfoViewModel<CameraInfo>
    {
        public CameraListItemViewModel(CameraInfo item) : base(item) { }
    }
}
