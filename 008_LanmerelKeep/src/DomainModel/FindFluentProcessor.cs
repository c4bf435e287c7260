using System.Collections.Generic;
using System.Threading.Tasks;
using MongoDB.Driver;

namespace Lanmerel.Keep.DomainModel
{
    /// <summary>
    /// Runs a find and gives its results.
    /// </summary>
    public class FindFluentProcessor<T>
    {
        private readonly IFindFluent<T, T> find;

        public FindFluentProcessor(IFindFluent<T, T> find)
        {
            this.find = find;
        }

        public Task<List<T>> ToListAsync() => find.ToListAsync();
    }
}
