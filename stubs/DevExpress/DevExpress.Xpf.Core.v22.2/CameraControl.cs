// Stand-in for DevExpress.Xpf.Editors.CameraControl (webcam preview): no camera device here, so nothing is shown and no snapshot is taken.
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace DevExpress.Xpf.Editors
{
    public class CameraControl : Control
    {
        public void Start() { }
        public void Stop() { }
        public BitmapSource TakeSnapshot() => null;
    }
}
