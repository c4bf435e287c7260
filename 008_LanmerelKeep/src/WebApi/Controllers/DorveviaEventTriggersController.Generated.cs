/*
 * Declares no actions of its own; it only passes the repository factory, mapper and message sender
 * on to RepositoryController.
 */
namespace Lanmerel.Keep.WebApi.Controllers
{
    using DomainModel;
    using System.Web.Http;


    public class DorveviaEventTriggersController : RepositoryController
    {
        public DorveviaEventTriggersController(IRepositoryFactory factory, AutoMapper.IMapper mapper, ISendMessage messageService) : base(factory, mapper, messageService){ }
     }
}
