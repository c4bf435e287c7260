/*
 * Folder record with no fields beyond those of BaseInfo.
 */
namespace Lanmerel.Keep.WebApi.Model
{
    public class FolderInfo : BaseInfo 
    {
    }
}
