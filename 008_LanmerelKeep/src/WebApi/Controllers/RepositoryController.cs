/*
 * Serves as the base for the API controllers: it requires an authenticated caller, exposes the
 * device and app ids taken from request headers, the mapper and the message service, and lazily
 * builds one repository per controller instance. On first await, the repository is bound to the
 * user id and instance id from the caller's claims. ForbiddenResult returns a 403 with a text
 * reason.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;
using AutoMapper;
using Nito.AsyncEx;
using Lanmerel.Keep.DomainModel;
using Lanmerel.Keep.WebApi.Model;

namespace Lanmerel.Keep.WebApi.Controllers
{
    [Authorize]
    public class RepositoryController : ApiController
    {
        /// <summary>
        /// Moniker used by derived controllers for ObjectMod audit events, with WebApiAppKey as the
        /// publishing app key.
        /// </summary>
        protected readonly Moniker ObjectModMoniker = new Moniker {Namespace = "KeepApiEvents", Nickname = "ObjectMod"};
        protected const string WebApiAppKey = "KeepApi";

        public RepositoryController(IRepositoryFactory factory, IMapper mapper, ISendMessage messageService)
        {
            Mapper = mapper;
            MessageService = messageService;

            // thread safe lazy loader that takes an Async func to run when values is first requested. This gives repeated synchronous access to the IRepository
            // while ensuring that the actual value is only returned after it's available as a Task
            Repository = new AsyncLazy<IRepository>(async () =>
            {
                // Runs on first await, when the request's User is available, not during
                // construction. A missing "sub" claim, or a User that is not a ClaimsPrincipal,
                // falls back to the fixed string.
                var userId = (User as System.Security.Claims.ClaimsPrincipal)?.FindFirst("sub")?.Value ?? "000000000000000000000000";

                var instanceId = (User as System.Security.Claims.ClaimsPrincipal)?.FindFirst("instance")?.Value ?? "000000000000000000000000";
                // A missing instance claim is only logged; the fallback id is still passed to the
                // repository.
                if (instanceId == "000000000000000000000000")
                {
                    Serilog.Log.Error("Unable to get instanceId from caller's Claims Principal");
                }
                
                var repo = await factory.Create(userId);
                // The instance is set before the repository is returned, so every action that
                // awaits Repository gets it already scoped.
                await repo.SetCurrentInstanceByIdAsync(instanceId);

                return repo;
            });
        }

        /// <summary>
        /// Contains is checked first because HttpHeaders.GetValues throws when the header is
        /// absent. Without the header the result is an empty string, otherwise it is the first
        /// value.
        /// </summary>
        protected string ClientDeviceId => Request.Headers.Contains("Keep-DeviceId") ? Request.Headers.GetValues("Keep-DeviceId").FirstOrDefault() : string.Empty;

        protected string ClientAppId => Request.Headers.Contains("Keep-AppId") ? Request.Headers.GetValues("Keep-AppId").FirstOrDefault() : string.Empty;

        protected IMapper Mapper { get; set; }
        protected ISendMessage MessageService { get; set; }

        protected AsyncLazy<IRepository> Repository { get; }

        public class ForbiddenResult : IHttpActionResult
        {
            private readonly HttpRequestMessage _request;
            private readonly string _reason;

            public ForbiddenResult(HttpRequestMessage request, string reason)
            {
                _request = request;
                _reason = reason;
            }

            public ForbiddenResult(HttpRequestMessage request)
            {
                _request = request;
                _reason = "Forbidden";
            }

            public Task<HttpResponseMessage> ExecuteAsync(CancellationToken cancellationToken)
            {
                // CreateResponse writes the reason as the body of a 403 response; the one-argument
                // constructor uses "Forbidden".
                return Task.FromResult(_request.CreateResponse(System.Net.HttpStatusCode.Forbidden, _reason));
            }
        }
    }
}
