/*
 * A DorveviaReader subtype adding serial, version and lock status fields; it keeps the base
 * peripheral type and destination-settings checks on save.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Security.Authentication;
using Lanmerel.Keep.WebApi.Model;

namespace Lanmerel.Keep.DomainModel
{
    public class NdeReader : DorveviaReader
    {
        public string SerialNumber { get; set; }

        public string VersionNumber { get; set; }

        public SchlageStatus LockStatus { get; set; }
    }
}
