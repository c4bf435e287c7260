/*
 * Marker attribute with no data; only its presence on a member matters.
 */
using System;

namespace Lanmerel.Keep.DomainModel
{
    class AllowUpdateAttribute : System.Attribute
    {
        public AllowUpdateAttribute()
        {
        }
    }
}
