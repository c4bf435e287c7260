/*
 * Empty class that declares no members and carries no data.
 */
namespace Lanmerel.Keep.Windows
{
    public class CompanyModel
    {
      
    }
}
