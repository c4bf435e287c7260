using System;

namespace Lanmerel.Keep.WebApi.Model
{
    /// <summary>
    /// A link defines a relationship between the current object and another.
    /// </summary>
    public class Link
    {
        /// <summary>
        /// Implicit conversion to string gives the href; a null Link or Anchor throws.
        /// </summary>
        public static implicit operator String(Link link)
        {
            return link.Anchor.Href; 
        }
        /// <summary>
        /// Same href as the implicit conversion.
        /// </summary>
        public override String ToString()
        {
            return Anchor.Href;
        }
        /// <summary>
        /// Describes the relationship that the link defines.
        /// </summary>
        public string Relation { get; set; }

        /// <summary>
        /// An anchor to the item.
        /// </summary>
        public Anchor Anchor { get; set; }

    }
}
