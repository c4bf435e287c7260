using System.Threading.Tasks;

namespace Lanmerel.Keep.DomainModel
{
    /// <summary>
    /// Implemented by domain objects that depend on the current instance or have instance specific business rules
    /// </summary>
    public interface IVerifyInstance
    {
        /// <summary>
        /// Called just prior to validation to allow an instance to modify values or throw an exception for invalid inserts
        /// </summary>
        /// <param name="repository">Repository to use such as branch or char</param>
        Task BeforeAdd(Repository repository);
        
        /// <summary>
        /// Called after an instance has been deleted to allow for further cleanup, such as resetting upstream nodes
        /// </summary>
        /// <param name="repository">Branch or specific char to verify for</param>
        Task AfterDelete(Repository repository);

        /// <summary>
        /// Called before an item is updated to give an instance a last chance to circumvent the operation
        /// </summary>
        Task BeforeUpdate(Repository repository);
    }
}
