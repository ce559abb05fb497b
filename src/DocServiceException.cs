/*
 * Defines the exception used by the PDF upload path. It carries one of four fixed user-facing
 * messages together with an area code and an error code. Both public constructors lead into the
 * private one. That constructor builds the display text by appending the numeric area and the
 * error code to the message, and the log message doubles as the display message.
 */
using System;
using Intuit.Applications.ProSeries.Utils.SharedExceptions;

namespace Intuit.Applications.ProSeries.PDFCloud
{
    public class DocServiceException : DisplayableException
    {
        /// <summary>
        /// Values appear in the display text as their integer position, so reordering or inserting
        /// members changes the codes users see: TaxApplication is 0, GetDocURL 1 and GetAccessURL
        /// 2.
        /// </summary>
        public enum PDFCloudAreaCode
        {
            TaxApplication,
            GetDocURL,
            GetAccessURL
        }
        public const string BAD_AUTH_HEADER =
        "You must be signed in to Intuit Connected Services in order to upload a PDF of your client's tax return. Please sign in to Intuit Connected Services and try your request again.";

        public const string SERVICE_DOWN =
            "The online service for uploading a PDF of your client's tax return is currently unavailable. Please wait 30 minutes and try your request again.";

        public const string UNAUTHORIZED =
            "Your Intuit Connected Services account is not authorized to access the online service to upload a PDF of your client's tax return. Please contact Customer Service to resolve.";

        public const string UNEXPECTED_ERROR =
            "An unexpected error has occurred when trying to access the online service for uploading a PDF of your client's tax return. Please try to upload again and if this error continues contact technical support.";

        private const PDFCloudAreaCode DEFAULT_AREA = PDFCloudAreaCode.TaxApplication;
        public const string DEFAULT_ERROR_CODE = "0";
        
        /// <summary>
        /// Used for failures that have no service status, so the displayed text ends with "Error
        /// code: 0 - 0".
        /// </summary>
        public DocServiceException(string logMsg, Exception inner)
            : this(logMsg, PDFCloudAreaCode.TaxApplication, DEFAULT_ERROR_CODE, inner)
        {
        }

        public DocServiceException(string logMsg, PDFCloudAreaCode area, string errorCode, Exception inner)
            : this(logMsg, area, errorCode, logMsg, true, inner)
        {
        }

        private DocServiceException(string logMsg, PDFCloudAreaCode area, string errorCode = DEFAULT_ERROR_CODE, string displayMsg= "", bool display=true,
                Exception inner = null)
            : base(logMsg, FormatDisplayMessage(displayMsg, area, errorCode), display, inner)
        {
        }

        /// <summary>
        /// For area GetDocURL and errorCode "401", the result is the message, a blank line, then
        /// "Error code: 1 - 401".
        /// </summary>
        private static string FormatDisplayMessage(string displayMsg, PDFCloudAreaCode area, string errorCode)
        {
            return displayMsg + System.Environment.NewLine + System.Environment.NewLine + string.Format("Error code: {0} - {1}", (int)area, errorCode);
        }
    }
}
