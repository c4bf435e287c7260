using System;

namespace Lanmerel.Keep.WebApi.Model
{
    public class BoschPanelInfo : BaseInfo
    {
        public string IpAddress { get; set; }
        public int Port { get; set; }
        public string PassCode { get; set; }
        public string VersionNumber { get; set; }
        public string TimeZone { get; set; }
        public string UserRange { get; set; }
        public PanelStatusItem Status { get; set; }
        public DateTime? LastPing { get; set; }
        public String BoschServiceId { get; set; }
    }

    public class B3512Info : BoschPanelInfo
    {
    }

    public class B4512Info : BoschPanelInfo
    {
    }

    public class B5512Info : BoschPanelInfo
    {
    }

    public class B6512Info : BoschPanelInfo
    {
    }

    public class B8512GInfo : BoschPanelInfo
    {
    }

    public class B9512GInfo : BoschPanelInfo
    {
    }

    public class D7412Gv4Info : BoschPanelInfo
    {
    }

    public class D9412Gv4Info : BoschPanelInfo
    {
    }
}
