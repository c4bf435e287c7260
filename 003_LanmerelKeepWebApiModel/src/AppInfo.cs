/*
 * Registered app record: an API key, action names, a service-app flag and Node entries, each
 * naming a node and its parent node.
 */
using System;

namespace Lanmerel.Keep.WebApi.Model
{
    public class AppInfo : BaseInfo 
    {
        public String ApiKey { get; set; }
        public String[] Actions { get; set; }
        public Node[] Systems { get; set; }
        public Boolean IsServiceApp { get; set; }
    }
    public class Node
    {
        public String ParentNode { get; set; }
        public String NodeName { get; set; }
    };
}
