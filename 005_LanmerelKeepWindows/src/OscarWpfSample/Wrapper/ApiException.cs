/*
 * Carries a native result code and its text as an exception whose Message joins the base message,
 * that text and the code's enum name.
 */
using System;

namespace OscarWpfSample.Wrapper
{
    public class ApiException : SystemException
    {
        public ApiException(int errorcode, String message)
        {
            ErrorCode = (ApiDefs.OscarResultCodes)errorcode;
            OscarMessage = message;
        }

        /// <summary>
        /// For errorcode 4 and text "x", the message ends with ": x, Error: ORESULT_INVALID_ARG".
        /// </summary>
        public override String Message
        {
            get { return base.Message + ": " + OscarMessage + ", Error: " + ErrorCode.ToString(); }
        }

        public ApiDefs.OscarResultCodes ErrorCode { get; set; }

        public String OscarMessage { get; set; }
    }
}
