namespace Lanmerel.Keep.DomainModel
{
    /// <summary>
    /// An MQTT message the repository builds for a device change.
    /// </summary>
    public class MqttData
    {
        public string Topic { get; set; }
        public int QualityOfService { get; set; }
        public bool Retain { get; set; }
        public string Message { get; set; }
        public EventAggregator EventAggregator { get; set; }
    }

    /// <summary>
    /// The receiver of the repository's MQTT messages.
    /// </summary>
    public class EventAggregator
    {
    }
}
