namespace Lanmerel.Keep.WebApi
{
    /// <summary>
    /// The HTTP method an audit event records as its action.
    /// </summary>
    public enum WebMethodContext
    {
        Post,
        Put,
        Delete
    }
}
