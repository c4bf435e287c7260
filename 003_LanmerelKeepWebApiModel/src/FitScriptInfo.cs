namespace Lanmerel.Keep.WebApi.Model
{
    public class FitScriptInfo : BaseInfo
    {
    }

    public class FitScriptExecSpecInfo : BaseInfo
    {
    }
}
