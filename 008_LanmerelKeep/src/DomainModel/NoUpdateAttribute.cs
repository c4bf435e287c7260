/*
 * Marker attribute with no data; Schedule puts it on Index.
 */
using System;

namespace Lanmerel.Keep.DomainModel
{
    class NoUpdateAttribute : System.Attribute
    {
        public NoUpdateAttribute()
        {
        }
    }
}
