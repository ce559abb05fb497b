// Stand-in for the outside REST gateway library's download service client: posts a return
// document as JSON to POST {host}/accessurls and returns the share link that the service answers.
using System;
using System.Collections.Generic;
using System.Net.Http.Json;
using System.Text.Json;
using com.intuit.talredex.applications.adg.RESTGateway.PTGReturnDownload.Domain;
using com.intuit.talredex.applications.adg.RESTGateway.PTGReturnDownload.Interface;

namespace com.intuit.talredex.applications.adg.RESTGateway.PTGReturnDownload.Domain
{
    public class ReturnDocument
    {
        public string documentUrl;
        public string passwordHash;
        public List<string> shareEmails = new List<string>();
        public DateTime validTo;

        public void addShareEmail(string email)
        {
            shareEmails.Add(email);
        }

        public void setValidTo(DateTime date)
        {
            validTo = date;
        }
    }
}

namespace com.intuit.talredex.applications.adg.RESTGateway.PTGReturnDownload.Interface
{
    public interface IPTGReturnDownloadGateway
    {
        string AuthorizationHeader { get; set; }
        string createAccessUrl(ReturnDocument returnDocument);
    }
}

namespace com.intuit.talredex.applications.adg.RESTGateway.PTGReturnDownload.Implementation
{
    public class PTGReturnDownloadSvcConfiguration : GatewayConfiguration
    {
        public PTGReturnDownloadSvcConfiguration(string hostUrl)
            : base(hostUrl)
        {
        }
    }

    public class PTGReturnDownloadGateway : IPTGReturnDownloadGateway
    {
        private static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions { IncludeFields = true };
        private readonly PTGReturnDownloadSvcConfiguration _configuration;

        public PTGReturnDownloadGateway(PTGReturnDownloadSvcConfiguration configuration)
        {
            _configuration = configuration;
        }

        public string AuthorizationHeader { get; set; }

        public string createAccessUrl(ReturnDocument returnDocument)
        {
            return GatewayClient.Post(_configuration, "/accessurls", JsonContent.Create(returnDocument, options: JsonOptions), AuthorizationHeader);
        }
    }
}
