/*
 * Describes a firmware release by name, description, device type, version strings, public flag and
 * release date, plus an optional list of links.
 */
using System;

namespace Lanmerel.Keep.WebApi.Model
{
    public class EngageFirmwareSpec
    {
        public string? Name { get; set; }
        public string? Description { get; set; }
        public string? DeviceType { get; set; }
        [GeneratorIgnore]
        public string? ExtendedVersion { get; set; }
        public bool IsPublic { get; set; }
        public DateTime ReleaseDate { get; set; }
        [GeneratorIgnore]
        public string? Version { get; set; }
        public EngageLink[]? Links { get; set; }
    }

    /// <summary>
    /// Each link pairs an Href with a Rel, both nullable strings.
    /// </summary>
    public class EngageLink
    {
        public string? Href { get; set; }
        public string? Rel { get; set; }
    }
}
