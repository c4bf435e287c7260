/*
 * Free-form record holding a type name, a values string and an update-event publishing flag.
 */
using System;

namespace Lanmerel.Keep.WebApi.Model
{
    public class GenericInfo : BaseInfo
    {
        public String TypeName { get; set; }
        public String Values { get; set; }

        public Boolean ShouldPublishUpdateEvents { get; set; }
    }
}
