// Part of the stand-in for the outside REST gateway library: the HTTP exchange both gateways share.
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using com.intuit.talredex.applications.adg.RESTGateway.Exceptions;

namespace com.intuit.talredex.applications.adg.RESTGateway
{
    /// <summary>
    /// Where a gateway sends its requests, and how long it waits for an answer.
    /// </summary>
    public abstract class GatewayConfiguration
    {
        protected GatewayConfiguration(string hostUrl)
        {
            HostUrl = hostUrl;
        }

        public string HostUrl { get; }

        public TimeSpan Timeout { get; set; } = TimeSpan.FromSeconds(100);
    }

    internal static class GatewayClient
    {
        /// <summary>
        /// Posts the content to the path under the configured host with the Authorization header and
        /// returns the answer's body; maps a failed status to the gateway exceptions and an expired
        /// timeout to TimeoutException.
        /// </summary>
        internal static string Post(GatewayConfiguration configuration, string path, HttpContent content, string authorizationHeader)
        {
            var request = new HttpRequestMessage(HttpMethod.Post, configuration.HostUrl.TrimEnd('/') + path) { Content = content };
            request.Headers.TryAddWithoutValidation("Authorization", authorizationHeader);
            var timeout = configuration.Timeout;
            using (var client = new HttpClient { Timeout = timeout })
            {
                HttpResponseMessage response;
                try
                {
                    response = client.Send(request);
                }
                catch (TaskCanceledException e)
                {
                    throw new TimeoutException("No answer from " + request.RequestUri + " within " + timeout, e);
                }
                using (response)
                {
                    var status = response.StatusCode;
                    if (status == HttpStatusCode.Unauthorized || status == HttpStatusCode.Forbidden)
                        throw new UnauthorizedException(status);
                    if ((int)status >= 500)
                        throw new RequestServerException(status);
                    if ((int)status >= 400)
                        throw new RequestClientException(status);
                    using (var reader = new StreamReader(response.Content.ReadAsStream()))
                    {
                        return reader.ReadToEnd();
                    }
                }
            }
        }
    }
}
