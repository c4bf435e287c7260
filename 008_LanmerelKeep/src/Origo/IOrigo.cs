/*
 * Declares asynchronous operations keyed by an OrigoCustomerConfiguration: getting an access
 * token, reading the customer, creating, inviting, finding and removing users, revoking
 * credentials, and registering or unregistering callbacks. Each returns a tuple whose success flag
 * and ErrorResponse report the outcome, some with a payload such as the token, a Customer or a
 * JObject. GetAccessTokenAsync yields an access token, and each of the other eight methods takes
 * an access_token argument.
 */
namespace Lanmerel.Keep.Origo
{
    using System.Threading.Tasks;
    using Newtonsoft.Json.Linq;
    using System;
    using DomainModel;
    using WebApi;
    using MongoDB.Bson;

    public interface IOrigo
    {
        /// <summary>
        /// verify defaults to false when omitted.
        /// </summary>
        Task<(bool success, string access_token, ErrorResponse err)> GetAccessTokenAsync(IRepository repository, DomainModel.OrigoCustomerConfiguration settings, ObjectId instanceScopeId, bool verify = false);
        Task<(bool success, Customer customer, ErrorResponse err)> GetCustomerAsync(DomainModel.OrigoCustomerConfiguration settings, string access_token);
        /// <summary>
        /// userId is a long, the same type RemoveUserAsync takes.
        /// </summary>
        Task<(bool success, JObject response, ErrorResponse err)> SendInviteToUserAsync(DomainModel.OrigoCustomerConfiguration settings, IRepository repository, string access_token, Person person, long userId, DateTime activeOn, DateTime expiresOn);
        Task<(bool success, JObject response, ErrorResponse err)> GetOrigoUserForPersonAsync(DomainModel.OrigoCustomerConfiguration settings, string access_token, Person person);
        Task<(bool success, ErrorResponse err)> RegisterForCallbacksAsync(DomainModel.OrigoCustomerConfiguration settings, IRepository repo, string access_token, string keepBaseAddress, ObjectId instanceScopeId);
        Task<(bool success, ErrorResponse err)> UnregisterForCallbackAsync(DomainModel.OrigoCustomerConfiguration settings, IRepository repo, string access_token);
        Task<(bool success, JObject response, ErrorResponse err)> CreateOrigoUserAsync(DomainModel.OrigoCustomerConfiguration settings, IRepository repository, string access_token, Person person, DateTime activeOn, DateTime expiresOn);
        Task<(bool success, ErrorResponse err)> RevokeCredentialAsync(DomainModel.OrigoCustomerConfiguration settings, string access_token, long origoCredentialId);
        Task<(bool success, ErrorResponse err)> RemoveUserAsync(DomainModel.OrigoCustomerConfiguration settings, string access_token, long userId);
    }
}
