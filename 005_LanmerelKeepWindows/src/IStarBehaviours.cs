/*
 * Two string constants for the unsupervised behaviours; their case differs, with "NO" in capitals
 * and "Yes" in mixed case.
 */
namespace Lanmerel.Keep.Windows
{
    public class IStarBehaviours
    {
        public const string Unsupervised_NO = "Unsupervised NO";
        public const string Unsupervised_Yes = "Unsupervised Yes";
    }
}
