using System.Windows.Controls;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// The layer of a floorplan's canvas that holds the frame of the item being dragged or resized.
    /// </summary>
    public class DragAndResize : ContentControl
    {
    }
}
