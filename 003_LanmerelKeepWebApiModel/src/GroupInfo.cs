/*
 * Group record adding only a free-text description.
 */
namespace Lanmerel.Keep.WebApi.Model
{
    public class GroupInfo : BaseInfo
    {
        public string Description { get; set; }
    }
}
