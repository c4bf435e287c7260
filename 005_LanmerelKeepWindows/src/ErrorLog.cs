/*
 * One recorded error, giving its creation time, exception type, message and stack trace, plus the
 * document name and action involved.
 */
using System;

namespace Lanmerel.Keep.Windows
{
    public class ErrorLog
    {
        public DateTime CreatedOn { get; set; }
        public string ExceptionType { get; set; }
        public string Message { get; set; }
        public string StackTrace { get; set; }
        public string DocumentName { get; set; }
        public string Action { get; set; }
    }
}
