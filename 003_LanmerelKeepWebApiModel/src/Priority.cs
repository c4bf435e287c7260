namespace Lanmerel.Keep.WebApi.Model
{
    /// <summary>
    /// Reporting priority of an input scanner status, stored as a number: the alarm row uses 0,
    /// faults 1 and normal 2.
    /// </summary>
    public enum Priority
    {
        Alarm,
        Fault,
        Normal
    }
}
