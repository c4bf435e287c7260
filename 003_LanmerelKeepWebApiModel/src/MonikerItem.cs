/*
 * Name pair made of a namespace and a nickname.
 */
using System;

namespace Lanmerel.Keep.WebApi.Model
{
    public class MonikerItem
    {
        public String Namespace { get; set; }
        public String Nickname { get; set; }
    }
}
