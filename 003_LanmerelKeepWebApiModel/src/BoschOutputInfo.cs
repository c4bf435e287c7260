using System;

namespace Lanmerel.Keep.WebApi.Model
{
    public class BoschOutputInfo : BoschPanelPeripheralInfo
    {
        public BoschOutputStatusItem Status { get; set; }
    }
}
