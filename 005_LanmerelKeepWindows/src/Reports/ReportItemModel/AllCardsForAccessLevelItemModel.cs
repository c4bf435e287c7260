namespace Reports.ReportItemModel
{
    /// <summary>
    /// One row of the report, as its grid shows it.
    /// </summary>
    public class AllCardsForAccessLevelItemModel
    {
        public object Person { get; set; }
        public object WorkPhone { get; set; }
        public object WorkEmail { get; set; }
        public object AcessLevel { get; set; }
        public object BadgeType { get; set; }
        public object DisplayCardNumber { get; set; }
        public object EncodedCardNumber { get; set; }
        public object Tags { get; set; }
    }
}
