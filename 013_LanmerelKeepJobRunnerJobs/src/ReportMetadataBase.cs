/*
 * Adds no members; the report settings classes derive from it and so inherit the time-frame check
 * of JobMetadataBase.
 */
namespace Lanmerel.Keep.JobRunner.Jobs
{
    public class ReportMetadataBase : JobMetadataBase
    {

    }
}
