namespace Lanmerel.Keep.DomainModel
{
    /// <summary>
    /// Options of a secure query; no query sets any yet.
    /// </summary>
    public class QueryOptions
    {
        public static QueryOptions Empty { get; } = new QueryOptions();
    }
}
