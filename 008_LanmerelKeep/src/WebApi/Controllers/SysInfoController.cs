/*
 * Reports the running assembly's version, the current UTC time and Startup.ServerId from one GET
 * endpoint, and the UTC time alone from another.
 */
using Lanmerel.Keep.WebApi.Model;
using System;
using System.Net.Http;
using System.Reflection;
using System.Web.Http;

namespace Lanmerel.Keep.WebApi.Controllers
{
    [RoutePrefix("api/sysinfo")]
    public class SysInfoController : ApiController
    {
        [Route]
        [HttpGet]
        public IHttpActionResult Get()
        {
            // The version is read from the executing assembly, which is the one containing this
            // controller.
            Version assemblyVersion = Assembly.GetExecutingAssembly().GetName().Version;

            return Ok(new SysInfo()
            {
                Version = assemblyVersion.ToString(),
                ServerTime = DateTime.UtcNow,
                ServerId = Startup.ServerId
            });
        }

        [Route("datetime")]
        [HttpGet]
        public IHttpActionResult GetTime()
        {
            return Ok(DateTime.UtcNow);
        }
    }
}
