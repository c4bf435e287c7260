/*
 * Extends BaseInfo with an Origo customer configuration object.
 */
using Lanmerel.Keep.WebApi.Model;

namespace Lanmerel.Keep.Windows
{
    public class LocalOrigoInfo : BaseInfo
    {
        public Keep.Origo.OrigoCustomerConfiguration ConfigurationObject { get; set; }
    }
}
