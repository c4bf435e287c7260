/*
 * Reader subclass that adds a reader type, a lock function, serial and version strings and a lock
 * status record to its base reader.
 */
namespace Lanmerel.Keep.DomainModel
{
    public class LeReader : DorveviaReader
    {
        public SchlageLeReaderTypes LeReaderType { get; set; }
        public SchlageLockFunctions LockFunction { get; set; }
        public string SerialNumber { get; set; }
        public string VersionNumber { get; set; }
        public SchlageStatus LockStatus { get; set; }
    }
}
