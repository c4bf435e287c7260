namespace Lanmerel.Keep.Windows
{
    using System.Collections.ObjectModel;
    using Lanmerel.Keep.WebApi.Model;

    /// <summary>
    /// A hardware item whose live status is shown (hardware lists and floorplans); the
    /// hardware-status events update it.
    /// </summary>
    public interface IHardwareStatus
    {
        BaseInfo Hardware { get; }

        string HardwareType { get; }

        string StatusText { get; set; }

        string StatusColor { get; set; }

        string ConnectedTo { get; set; }

        ObservableCollection<HardwareStatus> Status { get; set; }

        byte[] Image { get; set; }
    }
}
