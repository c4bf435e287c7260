/*
 * Wraps a byte array and a content type as a Web API action result. When executed, it answers 200
 * OK with the bytes as the body and the given type as Content-Type. Nothing is built until
 * ExecuteAsync runs.
 */
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;

namespace Lanmerel.Keep.WebApi
{
    public class FileResult : IHttpActionResult
    {
        public FileResult(string contentType, byte[] content)
        {
            ContentType = contentType;
            Content = content;
        }

        private string ContentType { get; }

        private byte[] Content { get; }

        public Task<HttpResponseMessage> ExecuteAsync(CancellationToken cancellationToken)
        {
            var response = new HttpResponseMessage(HttpStatusCode.OK)
            {
                Content = new ByteArrayContent(Content)
            };

            // MediaTypeHeaderValue throws on a null or malformed media type, including one with
            // parameters such as a charset. A bad contentType therefore surfaces at execution, not
            // in the constructor.
            response.Content.Headers.ContentType = new MediaTypeHeaderValue(ContentType);

            return Task.FromResult(response);
        }
    }
}
