/*
 * Supplies the report's item hooks: both filters return true only for null input, and ConsumeData
 * returns each BSON document unchanged.
 */
using MongoDB.Bson;


namespace Reports.ReportLogic
{
    public partial class WorkWeekReportSummaryLogic : BaseReportLogic
    {
        protected override bool FilterItem(dynamic item)
        {
            return item == null;
        }

        protected override bool FilterExport(BsonDocument[] item)
        {
            return item == null;
        }

        protected override object ConsumeData(BsonDocument item)
        {
            // No conversion happens here; the document itself is the result.
            return item;
        }
    }
}
