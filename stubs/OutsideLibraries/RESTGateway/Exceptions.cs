// Stand-in for the outside REST gateway library's exceptions: each carries the status the service answered.
using System;
using System.Net;

namespace com.intuit.talredex.applications.adg.RESTGateway.Exceptions
{
    /// <summary>
    /// The service answered 401 or 403.
    /// </summary>
    public class UnauthorizedException : Exception
    {
        public UnauthorizedException(HttpStatusCode statusCode)
            : base("The service refused the sign-in: " + (int)statusCode)
        {
            StatusCode = statusCode;
        }

        public HttpStatusCode StatusCode { get; }
    }

    /// <summary>
    /// The service answered 5xx.
    /// </summary>
    public class RequestServerException : Exception
    {
        public RequestServerException(HttpStatusCode statusCode)
            : base("The service failed: " + (int)statusCode)
        {
            StatusCode = statusCode;
        }

        public HttpStatusCode StatusCode { get; }
    }

    /// <summary>
    /// The service answered another 4xx.
    /// </summary>
    public class RequestClientException : Exception
    {
        public RequestClientException(HttpStatusCode statusCode)
            : base("The service rejected the request: " + (int)statusCode)
        {
            StatusCode = statusCode;
        }

        public HttpStatusCode StatusCode { get; }
    }
}
