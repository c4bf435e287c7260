using System;
using System.Net;
using System.Threading.Tasks;
using System.Web.Http;
using AutoMapper;
using TinyIoC;
using Lanmerel.Keep.DomainModel;
using DomainLib = Lanmerel.Keep.DomainModel;
using SmtpSettings = Lanmerel.Keep.WebApi.Model.SmtpSettings;

namespace Lanmerel.Keep.WebApi.Controllers
{
	/// <summary>
	/// Interacts with the SMTP settings of the instance
	/// </summary>
	[RoutePrefix("api/smtpsettings")]
	public class SmtpController : RepositoryController
	{
		/// <summary>
		/// Constructor with dependency injection
		/// </summary>
		/// <param name="factory">repository factory</param>
		/// <param name="mapper">object mapper</param>
		/// <param name="messageService">service used to send email</param>
		public SmtpController(IRepositoryFactory factory, IMapper mapper, ISendMessage messageService)
			: base(factory, mapper, messageService)
		{
		}

		/// <summary>
		/// Get the current SmtpSettings for the instance
		/// </summary>
		/// <returns></returns>
		[Route]
        [HttpGet]
        public async Task<IHttpActionResult> Get()
		{
			try
			{
				var repo = await Repository;
				// False is passed to GetSmtpSettings; the same flag must be kept if the read
				// behaviour is to stay as it is.
				var settings = await repo.GetSmtpSettings(false);

				return Ok(Mapper.Map<SmtpSettings>(settings));
			}
			catch (KeepException ke)
			{
				// Errors raised by the domain layer are returned as 400, anything else as 500,
				// both with an ErrorResponse body.
				return this.StatusCodeWithContent(HttpStatusCode.BadRequest, (ErrorResponse)ke);
			}
			catch (Exception e)
			{
				return this.StatusCodeWithContent(HttpStatusCode.InternalServerError, (ErrorResponse)e);
			}
		}

		/// <summary>
		/// Set SmtpSettings for the instance
		/// </summary>
		/// <param name="settings">SmtpSettings to replace whatever is currently set for the instance</param>
		/// <returns></returns>
		[Route]
        [HttpPut]
        public async Task<IHttpActionResult> Put([FromBody] SmtpSettings settings)
		{
			try
			{
				var repo = await Repository;
				// The given settings replace the stored ones whole, and the response maps back
				// what the repository returns, not the request body.
				var newSettings = await repo.SetSmtpSettings(Mapper.Map<DomainLib.SmtpSettings>(settings));

				return Ok(Mapper.Map<SmtpSettings>(newSettings));
			}
			catch (KeepException ke)
			{
				return this.StatusCodeWithContent(HttpStatusCode.BadRequest, (ErrorResponse)ke);
			}
			catch (Exception e)
			{
				return this.StatusCodeWithContent(HttpStatusCode.InternalServerError, (ErrorResponse)e);
			}
		}

		/// <summary>
		/// Update the Smtp Send function provider for AWS
		/// </summary>
		[Route("useaws")]
		[HttpPut]
		public async Task<IHttpActionResult> UseAws()
		{
			return await SwitchSendMessageProvider<AwsSendMessage>();
		}

		/// <summary>
		/// Update the Smtp Send function provider for Local
		/// </summary>
		[Route("uselocal")]
		[HttpPut]
		public async Task<IHttpActionResult> UseLocal()
		{
			return await SwitchSendMessageProvider<LocalSendMessage>();
		}

		/// <summary>
		/// Sets the SMTP send provider to the given type
		/// </summary>
		/// <typeparam name="T">The send message provider to use</typeparam>
		/// <returns></returns>
		private async Task<IHttpActionResult> SwitchSendMessageProvider<T>() where T : SendMessageBase
		{
			try
			{
				var repo = await Repository;

				// SMTP configuration is stored at the root instance
				// Must be logged in at the Root Instance
				if (repo.CurrentInstance.InFolderId != null)
				{
					// Only a root instance has no parent folder; a user signed in at a child
					// instance is refused with 403.
					return this.StatusCodeWithContent(HttpStatusCode.Forbidden
						, new ErrorResponse()
						{
							Error = "NotRootInstance",
							Message = "User must be logged into the Root Instance"
						});
				}

				// User must have Update permission on the Instance
				bool? authorized = await repo.VerifyOperationRight(repo.CurrentInstance.Id.ToString(), false, WebApiAppKey, "Instance", "Update");
				// A null result from the permission check counts as refused.
				if (!(authorized ?? false))
				{
					return this.StatusCodeWithContent(HttpStatusCode.Forbidden
						, new ErrorResponse()
						{
							Error = "MissingPermission",
							Message = "User must have Update Permission on the Root Instance"
						});
				}

				// Registering replaces the ISendMessage type in the shared container for the whole
				// process, so later resolutions use T for every user; the provider name is then
				// saved so the choice is persisted as well.
				TinyIoCContainer.Current.Register<ISendMessage, T>();
				await DomainLib.Repository.SetSmtpProvider(typeof(T).Name);

				return Ok();
			}
			catch (KeepException ke)
			{
				return this.StatusCodeWithContent(HttpStatusCode.BadRequest, (ErrorResponse)ke);
			}
			catch (Exception e)
			{
				return this.StatusCodeWithContent(HttpStatusCode.InternalServerError, (ErrorResponse)e);
			}
		}
	}
}
