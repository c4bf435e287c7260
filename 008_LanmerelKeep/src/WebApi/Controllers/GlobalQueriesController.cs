/*
 * Checks whether a MAC address string is well formed and, if so, asks the repository whether it is
 * free for an optional controller. A badly formatted address is not an error: it comes back as 200
 * with IsValidFormat false. A valid one is canonicalised before the lookup, and that canonical
 * form is returned to the caller.
 */
using AutoMapper;
using Lanmerel.Keep.DomainModel;
using Lanmerel.Keep.WebApi.Model;
using System;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Web.Http;

namespace Lanmerel.Keep.WebApi.Controllers
{
    [RoutePrefix("api")]
    public class GlobalQueriesController : RepositoryController
    {
        public GlobalQueriesController(IRepositoryFactory factory, IMapper mapper, ISendMessage messageService)
            : base(factory, mapper, messageService) { }

        [Route("verifymac")]
        [HttpGet]
        public async Task<IHttpActionResult> VerifyMacAddress([FromUri] string macAddress, [FromUri] string controllerId = null)
        {
            try
            {
                // The pattern is anchored, so the whole input must be six hex pairs separated by
                // ':' or '-', optionally followed by ';' and one digit (a bridge's door controller).
                // For example "xx01-02-03-04-05-06yy" does not match.
                Regex macCheck = new Regex(@"^((?:[a-f0-9]{2}[:-]){5}[a-f0-9]{2})(?:;[0-9])?\z", RegexOptions.IgnoreCase);
                // Format failure returns 200 with both flags false and no CanonicalFormat, so
                // callers must read the flags rather than the status code.
                if( !macCheck.IsMatch(macAddress))
                    return Ok(new MacAddressQueryResult { IsAvailable = false, IsValidFormat = false });
                // Uppercasing and swapping '-' for ':' makes both notations equal; for example,
                // "aa-bb-cc-dd-ee-ff;1" becomes "AA:BB:CC:DD:EE:FF;1".
                string canonical = macAddress.ToUpper().Replace("-", ":");
                // When no controllerId is given, the string form of ObjectId.Empty is passed in
                // its place.
                bool isAvailable = await(await Repository).IsMacAddressAvailableAsync(canonical, controllerId ?? MongoDB.Bson.ObjectId.Empty.ToString());
                return Ok(new MacAddressQueryResult { IsAvailable = isAvailable, IsValidFormat = true, CanonicalFormat = canonical });
            }
            catch (KeepException x)
            {
                // Repository rule failures come back as 400 with their message; any other
                // exception becomes 500.
                return BadRequest(x.Message);
            }
            catch (Exception x)
            {
                return InternalServerError(x);
            }

        }
    }
}
