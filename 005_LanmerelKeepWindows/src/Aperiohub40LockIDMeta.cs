/*
 * Wraps a single lock ID string value as a metadata object.
 */
namespace Lanmerel.Keep.Windows
{
    public class Aperiohub40LockIDMeta
    {
        public string LockIDValue { get; set; }
    }
}
