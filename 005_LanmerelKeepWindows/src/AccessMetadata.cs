/*
 * Wraps an integer array named Schedules, which stays null until it is assigned.
 */
namespace Lanmerel.Keep.Windows
{
    public class AccessMetadata
    {
        public int[] Schedules { get; set; }
    }
}
