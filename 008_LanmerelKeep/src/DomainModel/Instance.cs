/*
 * An instance folder whose FullyQualifiedDomainName is checked before add and before update. Both
 * hooks run ValidateFQDNAsync and turn a failed result into a KeepException carrying its code and
 * message; AfterDelete does nothing.
 */
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;
using MongoDB.Driver;
using MongoDB.Driver.Linq;

namespace Lanmerel.Keep.DomainModel
{
    public class Instance : Folder, IVerifyInstance
    {
        /// <summary>
        /// The new keyword hides the inherited IdentityCounter with a nullable int starting at 0.
        /// </summary>
        public new int? IdentityCounter { get; set; } = 0;
        public string FullyQualifiedDomainName { get; set; }

        public PasswordPolicy PasswordPolicy { get; set; }

        public bool Holiday2OptIn { get; set; }

        public InstanceSettings InstanceSettings { get; set; }

        public async Task BeforeAdd(Repository repository)
        {
            var (valid, error, message) = await ValidateFQDNAsync();
            if (!valid)
            {
                throw new KeepException(error, message);
            }
        }

        /// <summary>
        /// Checks uniqueness first, then the pattern. The uniqueness test ignores case, so "Site.A"
        /// clashes with a stored "site.a", while a match on this object's own Id, as on update,
        /// passes. SingleOrDefaultAsync throws if two stored names match.
        /// </summary>
        private async Task<(bool, KeepExceptionMessages, string)> ValidateFQDNAsync()
        {
            var instance = await Repository.QueryFor<Instance>().SingleOrDefaultAsync(x=>x.FullyQualifiedDomainName.ToLower() == FullyQualifiedDomainName.ToLower());
            if (instance != null && instance.Id != Id)
            {
                return (false, KeepExceptionMessages.CannotInsertDuplicateName, $"Instance {FullyQualifiedDomainName} already exists");
            }

            if (!ValidFqdnPattern.IsMatch(FullyQualifiedDomainName))
            {
                return (false, KeepExceptionMessages.InvalidInstanceName, $"The Instance name {FullyQualifiedDomainName} does not match the regular expression {ValidFqdnPattern}");
            }

            return (true, KeepExceptionMessages.NoMessage, null);
        }

        /// <summary>
        /// Each character must be a letter, a digit or one of _ &amp; @ ' . -, with at least one
        /// character, so "north.site" passes and "north site" fails on the space.
        /// </summary>
        private static Regex ValidFqdnPattern = new Regex(@"^[_&@'\.\-a-zA-Z0-9]+$");
        
        public Task AfterDelete(Repository repository)
        {
            return Task.CompletedTask;
        }

        public async Task BeforeUpdate(Repository repository)
        {
            var (valid, error, message) = await ValidateFQDNAsync();
            if (!valid)
            {
                throw new KeepException(error, message);
            }
        }
    }
}
