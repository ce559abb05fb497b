// Stand-in for the online document service and the download service, on one loopback address.
// Usage: ServiceServer <prefix such as http://127.0.0.1:5080/> <Authorization value>
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace ServiceServer
{
    /// <summary>
    /// POST /documents stores the body and answers 201 with the document URL; POST /accessurls
    /// takes a return document and answers 200 with a share link, or 404 for a document it doesn't
    /// hold; GET /links/{id} returns the stored bytes until the end of the link's valid-to day.
    /// Both POSTs need the Authorization value given at the start, else 401.
    /// </summary>
    public sealed class StandInServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly string _prefix;
        private readonly string _authorization;
        private readonly ConcurrentDictionary<string, byte[]> _documents = new();
        private readonly ConcurrentDictionary<string, (string documentUrl, DateTime validTo)> _links = new();

        public static void Main(string[] args)
        {
            new StandInServer(args[0], args[1]);
            Console.WriteLine("Listening on " + args[0] + "; Ctrl+C stops.");
            Thread.Sleep(Timeout.Infinite);
        }

        public StandInServer(string prefix, string authorization)
        {
            _prefix = prefix;
            _authorization = authorization;
            _listener.Prefixes.Add(prefix);
            _listener.Start();
            Task.Run(Serve);
        }

        public void Dispose()
        {
            _listener.Close();
        }

        private async Task Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync();
                }
                catch (Exception) when (!_listener.IsListening)
                {
                    return;
                }
                _ = Task.Run(() => Handle(context.Request, context.Response));
            }
        }

        private void Handle(HttpListenerRequest request, HttpListenerResponse response)
        {
            try
            {
                var path = request.Url.AbsolutePath;
                if (request.HttpMethod == "GET" && path.StartsWith("/links/"))
                    Download(path.Substring("/links/".Length), response);
                else if (request.Headers["Authorization"] != _authorization)
                    Answer(response, HttpStatusCode.Unauthorized, "");
                else if (request.HttpMethod == "POST" && path == "/documents")
                    Upload(request, response);
                else if (request.HttpMethod == "POST" && path == "/accessurls")
                    CreateAccessUrl(request, response);
                else
                    Answer(response, HttpStatusCode.NotFound, "");
            }
            catch (Exception e)
            {
                Answer(response, HttpStatusCode.InternalServerError, e.Message);
            }
        }

        private void Upload(HttpListenerRequest request, HttpListenerResponse response)
        {
            var bytes = new MemoryStream();
            request.InputStream.CopyTo(bytes);
            var url = _prefix + "documents/" + Guid.NewGuid().ToString("N");
            _documents[url] = bytes.ToArray();
            Answer(response, HttpStatusCode.Created, url);
        }

        private void CreateAccessUrl(HttpListenerRequest request, HttpListenerResponse response)
        {
            using (var json = JsonDocument.Parse(request.InputStream))
            {
                var documentUrl = json.RootElement.GetProperty("documentUrl").GetString();
                if (documentUrl == null || !_documents.ContainsKey(documentUrl))
                {
                    Answer(response, HttpStatusCode.NotFound, "");
                    return;
                }
                var id = Guid.NewGuid().ToString("N");
                _links[id] = (documentUrl, json.RootElement.GetProperty("validTo").GetDateTime());
                Answer(response, HttpStatusCode.OK, _prefix + "links/" + id);
            }
        }

        private void Download(string id, HttpListenerResponse response)
        {
            if (!_links.TryGetValue(id, out var link) || DateTime.Today > link.validTo.Date)
            {
                Answer(response, HttpStatusCode.NotFound, "");
                return;
            }
            response.ContentType = "application/octet-stream";
            Answer(response, HttpStatusCode.OK, _documents[link.documentUrl]);
        }

        private static void Answer(HttpListenerResponse response, HttpStatusCode status, string text)
        {
            Answer(response, status, Encoding.UTF8.GetBytes(text));
        }

        private static void Answer(HttpListenerResponse response, HttpStatusCode status, byte[] body)
        {
            response.StatusCode = (int)status;
            response.Close(body, false);
        }
    }
}
