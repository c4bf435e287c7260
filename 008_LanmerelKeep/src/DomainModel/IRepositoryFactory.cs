/*
 * Declares asynchronous creation of an IRepository for a given user id.
 */
using System.Threading.Tasks;

namespace Lanmerel.Keep.DomainModel
{
    public interface IRepositoryFactory
    {
        Task<IRepository> Create(string userId);
    }
}
