using System.Windows;

namespace Lanmerel.Keep.Windows
{
    /// <summary>Object-link relations the client names by enum.</summary>
    public enum RelationType
    {
        InstanceScope
    }

    /// <summary>The reader modes a temporary reader mode action sets (its Mode, numbered as DorveviaReaderAccessMethods).</summary>
    public static class HostTemporaryMode
    {
        public const int Lockdown = (int)Lanmerel.Keep.WebApi.Model.DorveviaReaderAccessMethods.LockDown;
    }

    /// <summary>Type names of the generic objects the client reads.</summary>
    public static class GenericTypeNames
    {
        public const string CustomForm = "CustomForm";
    }

    /// <summary>The plain style of a grid cell that needs no colouring.</summary>
    public class DefaultStyle : Style
    {
    }

    /// <summary>Two values kept together (e.g. an ID photo's rendered height and width in its metadata).</summary>
    public class Pair<TFirst, TSecond>
    {
        public Pair()
        {
        }

        public Pair(TFirst first, TSecond second)
        {
            First = first;
            Second = second;
        }

        public TFirst First { get; set; }

        public TSecond Second { get; set; }
    }
}
