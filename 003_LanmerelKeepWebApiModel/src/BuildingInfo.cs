using System;

namespace Lanmerel.Keep.WebApi.Model
{
    public class BuildingInfo : BaseInfo
    {
        public MailingAddressInfo Address { get; set; }
        public double[] Coordinates { get; set; }
    }
}
