namespace Lanmerel.Keep.WebApi.Model
{
    public class KioskControllerInfo : ControllerInfo
    {
    }
}
