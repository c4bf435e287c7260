namespace Lanmerel.Keep.DomainModel
{
    /// <summary>
    /// The priorities the setup steps give event types (EventType.Priority), on the scale of the other steps and
    /// the driver's event types: 0 to 255, events from 50 up are pushed to mobile devices.
    /// </summary>
    public static class EventPriority
    {
        public const int Low = 25;
        public const int Normal = 50;
        public const int Noteworthy = 100;
        public const int Elevated = 150;
        public const int Critical = 200;
    }
}
