/*
 * License request line: a product code and a ValueAdded count.
 */
using System;

namespace Lanmerel.Keep.WebApi.Model
{
    public class RequestingComponent
    {
        public string PrivateProductCode { get; set; }
        public Int32 ValueAdded { get; set; }
    }
}
