/*
 * Creates a repository for a user id by awaiting Repository.GetRepositoryForUserAsync and
 * returning the result.
 */
using System;
using System.Threading.Tasks;

namespace Lanmerel.Keep.DomainModel
{
    public class RepositoryFactory : IRepositoryFactory
    {
        public async Task<IRepository> Create(string userId)
        {
            return await Repository.GetRepositoryForUserAsync(userId);
        }
    }
}
