/*
 * Supplies this report's base-class hooks: both filters return true only for a null argument, and
 * ConsumeData returns null for any document.
 */
using Lanmerel.Keep.WebApi.Model;
using MongoDB.Bson;
using CsvHelper;
using CsvHelper.Configuration;

namespace Reports.ReportLogic
{
    public partial class TimeAttendenceReportLogic : BaseReportLogic
    {
        protected override bool FilterItem(dynamic item)
        {
            return item == null;
        }

        protected override bool FilterExport(BsonDocument[] item)
        {
            return item == null;
        }

        protected override dynamic ConsumeData(BsonDocument item)
        {
            // The document's fields are never read before null is returned.
            dynamic result = null;

            return result;
        }
    }
}
