namespace Lanmerel.Keep.WebApi.Model
{
    /// <summary>
    /// Asks whether the current user holds an operation right.
    /// </summary>
    public class VerifyRightsRequest
    {
        public bool IncludeChildren { get; set; }
        public string AppKey { get; set; }
        public string System { get; set; }
        public string Action { get; set; }
        public string AppliesToKey { get; set; }
    }

    public class VerifytRightsResponse
    {
        public VerifyRightsRequest Request { get; set; }
        public bool? Granted { get; set; }
    }
}
