/*
 * Holds a single integer Build value.
 */
namespace Lanmerel.Keep.Dorvevia.SetupStaticData
{
    public class AppBuild
    {
        public int Build { get; set; }
    }
}
