/*
 * Implicitly converts exceptions into an Error and Message pair; a KeepException supplies the text
 * of its Error value, and any other exception supplies its type name.
 */
using System;
using Lanmerel.Keep.DomainModel;

namespace Lanmerel.Keep.WebApi
{
    public class ErrorResponse
    {
        public string Error { get; set; }
        public string Message { get; set; }

        public static implicit operator ErrorResponse(KeepException exception)
        {
            return new ErrorResponse {Error = exception.Error.ToString(), Message = exception.Message};
        }

        public static implicit operator ErrorResponse(Exception exception)
        {
            return new ErrorResponse {Error = exception.GetType().Name, Message = exception.Message};
        }
    }
}
