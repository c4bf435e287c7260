using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Security.Authentication;
using Lanmerel.Keep.WebApi.Model;

namespace Lanmerel.Keep.DomainModel
{
    /// <summary>
    /// Inherits the destination check on save from DorveviaReader.
    /// </summary>
    public class OsdpReader : DorveviaReader
    {
        public bool UseDefaultParameters { get; set; }
        public OsdbBaudRates BaudRate { get; set; }
        public int OsdpAddress { get; set; }
        public bool UseSecureChannel { get; set; }

        public string SerialNumber { get; set; }

        public string VersionNumber { get; set; }

        public AssuranceProfile AssuranceProfile { get; set; }
        
        /// <summary>
        /// Reports its own type as the peripheral type.
        /// </summary>
        public override Type GetPeripheralType()
        {
            return typeof(OsdpReader);
        }

        /// <summary>
        /// Reports DorveviaReader as the base type, so code grouping by base type treats these like
        /// other readers.
        /// </summary>
        public override Type GetBasePeripherialType() 
        {
            return typeof(DorveviaReader);
        }
    }
}
