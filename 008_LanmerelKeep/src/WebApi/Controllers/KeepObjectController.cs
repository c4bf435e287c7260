/*
 * Binds the generic BaseController to KeepObject and BaseInfo under the folder's "base" route and
 * adds no actions of its own.
 */
namespace Lanmerel.Keep.WebApi.Controllers
{
    using System.Web.Http;

    using AutoMapper;

    using Lanmerel.Keep.DomainModel;
    using Lanmerel.Keep.WebApi.Model;

    [RoutePrefix("api/f/{folderId}/base")]
    public class KeepObjectController : BaseController<KeepObject, BaseInfo>
    {
        public KeepObjectController(IRepositoryFactory factory, IMapper mapper, ISendMessage messageService) 
            : base(factory, mapper, messageService)
        {
        }
    }
}
