namespace Lanmerel.Keep.DomainModel
{
    /// <summary>
    /// The metadata of a link that carries a status (an attendee's status on a visit); the visit
    /// mapper reads it as "Status".
    /// </summary>
    public class MetadataValue<T>
    {
        public MetadataValue(T status)
        {
            Status = status;
        }

        public T Status { get; set; }
    }
}
