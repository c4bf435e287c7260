/*
 * An alarm action kind that adds nothing to the base AlarmAction settings.
 */
namespace Lanmerel.Keep.DomainModel
{
    public class ExecuteProcedureAction : AlarmAction
    {
    }
}
