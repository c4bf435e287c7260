/*
 * Extends the base keep object with a location and with start and end dates for a project.
 */
using System;

namespace Lanmerel.Keep.DomainModel
{
    public class Project : KeepObject
    {
        // Physical Location
        public string Location { get; set; }
        public DateTime StartingOn { get; set; }
        public DateTime EndingOn { get; set; }
    }
}
