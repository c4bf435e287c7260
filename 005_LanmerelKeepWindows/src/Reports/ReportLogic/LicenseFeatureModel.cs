namespace Reports.ReportLogic
{
    /// <summary>
    /// One Feature of a licence certificate's ProductFeatures (its text is this, as JSON).
    /// </summary>
    public class LicenseFeatureModel
    {
        public string PrivateProductCode { get; set; }
        public string Currentvalue { get; set; }
    }
}
