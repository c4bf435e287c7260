using System;

namespace Lanmerel.Keep.Dorvevia.Actions
{
    /// <summary>
    /// The name a procedure editor lists an action type under; action types without it are not offered.
    /// (Not "Display": that name would clash with DataAnnotations' [Display] where both namespaces are used.)
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class ActionDisplayAttribute : Attribute
    {
        public string Name { get; set; }

        public string GetName()
        {
            return Name;
        }
    }
}
