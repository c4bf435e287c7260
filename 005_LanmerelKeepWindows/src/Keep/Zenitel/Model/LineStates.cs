namespace Keep.Zenitel.Model
{
    /// <summary>
    /// A Zenitel station's line state as the exchange reports it.
    /// </summary>
    public enum LineStates
    {
        StationConfiguredNotConnected = 16
    }
}
