namespace Lanmerel.Keep.WebApi.Model
{
    /// <summary>
    /// Which kind of object a custom form edits.
    /// </summary>
    public enum Editor
    {
        None,
        Person,
        Controller,
        Reader
    }
}
