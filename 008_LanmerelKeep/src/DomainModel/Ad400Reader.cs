/*
 * Reader subclass that adds a lock function, a keypad type, serial and version strings and a lock
 * status record to its base reader.
 */
namespace Lanmerel.Keep.DomainModel
{
    public class Ad400Reader : DorveviaReader
    {
        public SchlageLockFunctions LockFunction { get; set; }
        public SchlageKeypadTypes LockKeypadType { get; set; }
        public string SerialNumber { get; set; }
        public string VersionNumber { get; set; }
        public SchlageStatus LockStatus { get; set; }
    }
}
