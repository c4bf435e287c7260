/*
 * Operation right: a system name, its action names, a grant type and an enabled flag.
 */
using System;

namespace Lanmerel.Keep.WebApi.Model
{
    public class OperationRightInfo : BaseInfo
    {
        public string System { get; set; }
        public string[] Actions { get; set; }
        public GrantTypes GrantType { get; set; }
        public Boolean Enabled { get; set; }
    }
}
