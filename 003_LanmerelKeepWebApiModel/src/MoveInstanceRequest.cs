/*
 * Request naming a source instance key and a destination instance key.
 */
namespace Lanmerel.Keep.WebApi.Model
{
    public class MoveInstanceRequest
    {
        public string SourceInstanceKey { get; set; }
        public string ToInstanceKey { get; set; }
    }
}
