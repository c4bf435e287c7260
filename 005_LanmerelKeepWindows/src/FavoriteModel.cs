/*
 * A favorite entry made of a common name, an href and a System.Type.
 */
using System;

namespace Lanmerel.Keep.Windows
{
    public class FavoriteModel
    {
        public string CommonName { get; set; }
        public string Href { get; set; }
        public Type Type { get; set; }
    }
}
