namespace Lanmerel.Keep.WebApi.Model
{
    public enum LocalAreaReaderDirections
    {
        None,
        In,
        Out,
        TransitDc
    }
}
