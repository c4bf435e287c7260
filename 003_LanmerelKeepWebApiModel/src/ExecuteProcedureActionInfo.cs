/*
 * Alarm action with no settings beyond those of AlarmActionInfo.
 */
namespace Lanmerel.Keep.WebApi.Model
{
    public class ExecuteProcedureActionInfo : AlarmActionInfo
    {

    }
}
