using System;

namespace Lanmerel.Keep.WebApi.Model
{
    /// <summary>
    /// Common base of everything the API addresses by its own URL.
    /// </summary>
    public class Item
    {
        [GeneratorIgnore]
        public String Href { get; set; }
    }
}
