/*
 * Tests DocServiceWrapper.StorePDFAndReturnLink end to end against a StandInServer started on a
 * free loopback port, which xUnit builds anew for each test through the constructor and stops in
 * Dispose, together with deleting the temporary folder that holds the test files. Each failure
 * case expects a DocServiceException whose display message starts with a given text and ends with
 * a given error code. Some cases hand the wrapper a DocStorageController with one gateway swapped,
 * either to record what is sent or to shorten the timeout. Others point the document service at a
 * Responder that answers a fixed status or never answers.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using com.intuit.talredex.applications.adg.RESTGateway.FDPDocSvc.Implementation;
using com.intuit.talredex.applications.adg.RESTGateway.PTGReturnDownload.Domain;
using com.intuit.talredex.applications.adg.RESTGateway.PTGReturnDownload.Interface;
using Intuit.Applications.ProSeries.Utils.Encryption;
using Intuit.Applications.ProSeries.Utils.Logging;
using Intuit.Applications.ProSeries.Utils.UI;
using ServiceServer;
using Xunit;

namespace Intuit.Applications.ProSeries.PDFCloud.Tests
{
    public class DocServiceWrapperTests : IDisposable
    {
        private const string SIGN_IN = "Bearer test-sign-in";
        private const string SALT = "test-salt";
        private const int ENCRYPT_COUNT = 1000;
        private static readonly int YEAR = DateTime.Today.Year;

        private readonly string _serverUrl = LoopbackUrl();
        private readonly StandInServer _server;
        private readonly string _folder = Directory.CreateTempSubdirectory().FullName;

        public DocServiceWrapperTests()
        {
            _server = new StandInServer(_serverUrl, SIGN_IN);
        }

        public void Dispose()
        {
            _server.Dispose();
            Directory.Delete(_folder, true);
        }

        [Fact]
        public async Task TwoPDFsGiveTwoLinksThatDownloadTheirStoredDocuments()
        {
            var wrapper = new DocServiceWrapper(_serverUrl, _serverUrl, SIGN_IN, 5, YEAR, SALT, ENCRYPT_COUNT);
            var first = Pdf("first.pdf", 100);
            // 100 and 5000 bytes, both under the 5 MB limit passed above; the different sizes also
            // seed different random contents in Pdf.
            var second = Pdf("second.pdf", 5000);

            var firstLink = wrapper.StorePDFAndReturnLink(first, "first password", "a@example.com", IntPtr.Zero);
            var secondLink = wrapper.StorePDFAndReturnLink(second, "second password", "b@example.com", IntPtr.Zero);

            Assert.NotEqual(firstLink, secondLink);
            using (var http = new HttpClient())
            {
                Assert.Equal(Encrypted(first, "first password"), await http.GetByteArrayAsync(firstLink));
                Assert.Equal(Encrypted(second, "second password"), await http.GetByteArrayAsync(secondLink));
            }
        }

        [Fact]
        public void TheShareLinkIsNotSentTheEncryptionKey()
        {
            var download = new RecordingDownloadGateway();
            var controller = new DocStorageController(_serverUrl, _serverUrl, 5, YEAR, SALT, ENCRYPT_COUNT) { DownloadSvcGateway = download };
            var wrapper = new DocServiceWrapper(_serverUrl, _serverUrl, SIGN_IN, 5, YEAR, SALT, ENCRYPT_COUNT,
                controller, new LogWrapper("DocServiceWrapperTests"), new DialogPresenter());

            wrapper.StorePDFAndReturnLink(Pdf("return.pdf", 100), "password", "a@example.com", IntPtr.Zero);

            Assert.False(string.IsNullOrEmpty(download.Sent.passwordHash));
            // The hash sent with the share request must be present, yet differ from the key that
            // GenBase64Key derives for encryption from the same password, salt and count.
            Assert.NotEqual(new CryptoUtil(ENCRYPT_COUNT).GenBase64Key("password", SALT), download.Sent.passwordHash);
        }

        [Fact]
        public void ChecksBeforeTheUploadReportTheirOwnMessages()
        {
            var notSignedIn = new DocServiceWrapper(_serverUrl, _serverUrl, " ", 1, YEAR, SALT, ENCRYPT_COUNT);
            // A 1 MB limit is 1,048,576 bytes, so 1,048,577 bytes is one over. The size message is
            // expected even with a blank sign-in, ahead of the sign-in message that the small file
            // gets.
            AssertFails(notSignedIn, Pdf("big.pdf", 1024 * 1024 + 1), "The PDF of your client's tax return exceeds the maximum size limitation of 1MB", "0 - 0");
            AssertFails(notSignedIn, Pdf("small.pdf", 100), DocServiceException.BAD_AUTH_HEADER, "0 - 0");

            var signedIn = new DocServiceWrapper(_serverUrl, _serverUrl, SIGN_IN, 1, YEAR, SALT, ENCRYPT_COUNT);
            AssertFails(signedIn, Path.Combine(_folder, "missing.pdf"), DocServiceException.UNEXPECTED_ERROR, "0 - 0");
        }

        [Fact]
        public void ServiceFailuresReportTheirAreaAndCode()
        {
            var pdf = Pdf("return.pdf", 100);
            AssertFails(new DocServiceWrapper(_serverUrl, _serverUrl, "Bearer refused", 5, YEAR, SALT, ENCRYPT_COUNT), pdf, DocServiceException.UNAUTHORIZED, "1 - 401");
            // A tax year of 0 is expected to fail with the unexpected-error message and code 0 -
            // 0.
            AssertFails(new DocServiceWrapper(_serverUrl, _serverUrl, SIGN_IN, 5, 0, SALT, ENCRYPT_COUNT), pdf, DocServiceException.UNEXPECTED_ERROR, "0 - 0");

            var answersEmpty = LoopbackUrl();
            // GatewayClient returns the empty 201 body as the document URL, and the wrapper is
            // expected to report the service as down with that status.
            using (Responder(answersEmpty, HttpStatusCode.Created, ""))
                AssertFails(new DocServiceWrapper(answersEmpty, _serverUrl, SIGN_IN, 5, YEAR, SALT, ENCRYPT_COUNT), pdf, DocServiceException.SERVICE_DOWN, "1 - 201");

            var failing = LoopbackUrl();
            // 503 is at least 500, so GatewayClient throws RequestServerException.
            using (Responder(failing, HttpStatusCode.ServiceUnavailable, ""))
                AssertFails(new DocServiceWrapper(failing, _serverUrl, SIGN_IN, 5, YEAR, SALT, ENCRYPT_COUNT), pdf, DocServiceException.SERVICE_DOWN, "1 - 503");

            // The download service holds no document under a URL that another service answered.
            var foreignDocument = LoopbackUrl();
            using (Responder(foreignDocument, HttpStatusCode.Created, foreignDocument + "documents/1"))
                AssertFails(new DocServiceWrapper(foreignDocument, _serverUrl, SIGN_IN, 5, YEAR, SALT, ENCRYPT_COUNT), pdf, DocServiceException.SERVICE_DOWN, "2 - 404");

            var silent = LoopbackUrl();
            using (Responder(silent, null, null))
            {
                var controller = new DocStorageController(silent, _serverUrl, 5, YEAR, SALT, ENCRYPT_COUNT);
                // A 500 ms timeout replaces the default of 100 seconds, so the unanswered upload
                // soon ends in the TimeoutException that GatewayClient throws.
                controller.DocSvcGateway = new FDPDocSvcGateway(new FDPDocSvcConfiguration(silent) { Timeout = TimeSpan.FromMilliseconds(500) });
                var wrapper = new DocServiceWrapper(silent, _serverUrl, SIGN_IN, 5, YEAR, SALT, ENCRYPT_COUNT,
                    controller, new LogWrapper("DocServiceWrapperTests"), new DialogPresenter());
                AssertFails(wrapper, pdf, DocServiceException.SERVICE_DOWN, "0 - 408");
            }
        }

        /// <summary>
        /// Every call uses the same password and email, and only the start and end of the display
        /// message are checked.
        /// </summary>
        private static void AssertFails(DocServiceWrapper wrapper, string pdf, string message, string errorCode)
        {
            var e = Assert.Throws<DocServiceException>(() => wrapper.StorePDFAndReturnLink(pdf, "password", "a@example.com", IntPtr.Zero));
            Assert.StartsWith(message, e.DisplayMessage);
            Assert.EndsWith("Error code: " + errorCode, e.DisplayMessage);
        }

        private string Pdf(string name, int size)
        {
            var path = Path.Combine(_folder, name);
            var bytes = new byte[size];
            // Seeding with the size makes the contents repeatable for each size. The bytes are
            // random, not a real PDF.
            new Random(size).NextBytes(bytes);
            File.WriteAllBytes(path, bytes);
            return path;
        }

        private static byte[] Encrypted(string pdf, string password)
        {
            // Builds the expected upload apart from the wrapper, with the same salt and iteration
            // count the wrapper was given.
            var crypto = new CryptoUtil(ENCRYPT_COUNT);
            using (var input = File.OpenRead(pdf))
            using (var output = new MemoryStream())
            {
                crypto.encrypt(input, output, crypto.GenBase64Key(password, SALT), SALT);
                return output.ToArray();
            }
        }

        private static string LoopbackUrl()
        {
            // Binding to port 0 lets the system pick a free port, which is read and then released
            // for a listener to take.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return "http://127.0.0.1:" + port + "/";
        }

        /// <summary>
        /// Keeps the last ReturnDocument instead of contacting a service, and answers a fixed link.
        /// </summary>
        private class RecordingDownloadGateway : IPTGReturnDownloadGateway
        {
            public ReturnDocument Sent;
            public string AuthorizationHeader { get; set; }

            public string createAccessUrl(ReturnDocument returnDocument)
            {
                Sent = returnDocument;
                return "http://127.0.0.1/links/1";
            }
        }

        /// <summary>
        /// Answers every request with the status and body, or, with no status, never answers.
        /// </summary>
        private static HttpListener Responder(string url, HttpStatusCode? status, string body)
        {
            // Disposing the returned listener stops it. With a null status no response is ever
            // closed, so the client waits until its own timeout.
            var listener = new HttpListener();
            listener.Prefixes.Add(url);
            listener.Start();
            Task.Run(async () =>
            {
                while (true)
                {
                    var context = await listener.GetContextAsync();
                    if (status != null)
                    {
                        context.Response.StatusCode = (int)status;
                        context.Response.Close(Encoding.UTF8.GetBytes(body), false);
                    }
                }
            });
            return listener;
        }
    }
}
