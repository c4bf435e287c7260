/*
 * Overrides both filter hooks of the access request report; each returns true only when its input
 * is null.
 */
namespace Reports.ReportLogic
{
    public partial class AccessRequestReportLogic : BaseReportLogic
    {
        protected override bool FilterItem(dynamic item)
        {
            return item == null;
        }

        /// <summary>
        /// An empty array is not null, so it yields false.
        /// </summary>
        protected override bool FilterExport(MongoDB.Bson.BsonDocument[] item)
        {
            return item is null;
        }
    }
}
