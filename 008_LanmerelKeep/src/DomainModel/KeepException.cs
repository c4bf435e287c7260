/*
 * Exception that carries a KeepExceptionMessages code in Error, alongside its optional message and
 * inner exception.
 */
using System;

namespace Lanmerel.Keep.DomainModel
{

    public class KeepException : Exception
    {
        public KeepException(KeepExceptionMessages error, string message = null, Exception innerException = null) : base(message, innerException)
        {
            Error = error;
        }

        public KeepExceptionMessages Error { get; }
    }
}
