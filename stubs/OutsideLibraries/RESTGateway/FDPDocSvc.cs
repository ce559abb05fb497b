// Stand-in for the outside REST gateway library's document service client: uploads a document's
// bytes and attributes to POST {host}/documents and returns the document URL that the service answers.
using System;
using System.IO;
using System.Net.Http;
using com.intuit.talredex.applications.adg.RESTGateway.FDPDocSvc.Domain;
using com.intuit.talredex.applications.adg.RESTGateway.FDPDocSvc.Interface;

namespace com.intuit.talredex.applications.adg.RESTGateway.FDPDocSvc.Domain
{
    public class Document
    {
        public CommonAttributes commonAttributes;
    }

    public class CommonAttributes
    {
        public string name;
        public string type;
        public bool is7216;

        public CommonAttributes(string name, string type)
        {
            this.name = name;
            this.type = type;
        }
    }
}

namespace com.intuit.talredex.applications.adg.RESTGateway.FDPDocSvc.Interface
{
    public interface IFDPDocSvcGateway
    {
        string AuthorizationHeader { get; set; }
        string uploadDocument(Stream content, Document document);
    }
}

namespace com.intuit.talredex.applications.adg.RESTGateway.FDPDocSvc.Implementation
{
    public class FDPDocSvcConfiguration : GatewayConfiguration
    {
        public FDPDocSvcConfiguration(string hostUrl)
            : base(hostUrl)
        {
        }
    }

    public class FDPDocSvcGateway : IFDPDocSvcGateway
    {
        private readonly FDPDocSvcConfiguration _configuration;

        public FDPDocSvcGateway(FDPDocSvcConfiguration configuration)
        {
            _configuration = configuration;
        }

        public string AuthorizationHeader { get; set; }

        public string uploadDocument(Stream content, Document document)
        {
            var attributes = document.commonAttributes;
            var query = "?name=" + Uri.EscapeDataString(attributes.name) + "&type=" + Uri.EscapeDataString(attributes.type) + "&is7216=" + attributes.is7216;
            return GatewayClient.Post(_configuration, "/documents" + query, new StreamContent(content), AuthorizationHeader);
        }
    }
}
