/*
 * Pairs an integer alarm priority with a color that is stored as text.
 */
namespace Lanmerel.Keep.Windows
{
    public class AlarmPriorityDefaultModel
    {
        public int Priority { get; set; }
        public string Color { get; set; }
    }
}
