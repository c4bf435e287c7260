/*
 * A named floorplan whose items sit in an ObservableCollection that starts empty, so bound views
 * get add and remove notices.
 */
using System.Collections.ObjectModel;

namespace Lanmerel.Keep.Windows
{
    public class FloorplanModel
    {
        public string CommonName { get; set; }
        public ObservableCollection<FloorplanHardwareModel> FloorplanItems { get; set; } = new ObservableCollection<FloorplanHardwareModel>();
    }
}
