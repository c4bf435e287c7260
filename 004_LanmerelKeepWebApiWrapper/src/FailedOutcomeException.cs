/*
 * Carries a failed Flurl HTTP call as one exception, keeping the name of the calling method, the
 * response body, the request URL and the status code for callers that catch it.
 */
using System;
using System.Net;
using System.Runtime.CompilerServices;
using Flurl.Http;

namespace Lanmerel.Keep.WebApi.Wrapper
{
    public class FailedOutcomeException : Exception
    {
        /// <summary>
        /// CallerMemberName fills inFunction when it is omitted. The body is read by blocking on
        /// .Result, and any failure there is kept as text in ResponseString. A null httpException
        /// leaves all three response fields null.
        /// </summary>
        internal FailedOutcomeException(FlurlHttpException httpException, string message = null, [CallerMemberName] string inFunction="")
            :base(message, httpException)
        {
            InFunction = inFunction;
            try
            {
                ResponseString = httpException?.GetResponseStringAsync().Result;
            }
            catch (Exception ex)
            {
                ResponseString = "Unknown Critical Error: " + ex.Message;
            }
            Url = httpException?.Call?.FlurlRequest?.Url;
            HttpStatus = httpException?.Call?.HttpStatus;
        }

        public string InFunction { get; }
        public string ResponseString { get; }
        public string Url { get; }
        public HttpStatusCode? HttpStatus { get; }
    }
}
