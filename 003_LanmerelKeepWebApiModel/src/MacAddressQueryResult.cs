namespace Lanmerel.Keep.WebApi.Model
{
    public class MacAddressQueryResult
    {
        public bool IsAvailable { get; set; }
        public bool IsValidFormat { get; set; }
        public string CanonicalFormat { get; set; }
    }
}
