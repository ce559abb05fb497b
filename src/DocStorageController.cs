/*
 * Encrypts a local PDF into memory and sends it to two REST services. The first service stores the
 * encrypted bytes and returns a document URL. The second creates a share link for that URL,
 * addressed to an email and protected by a hash of the encryption key. PreparePDFForUpload must
 * run first, because it sets the file name, key and encrypted stream that the size check and both
 * service calls read. Service failures become DocServiceException with a fixed message, an area
 * code and the HTTP status as the error code.
 */
using System;
using System.IO;
using System.Net;
using com.intuit.talredex.applications.adg.RESTGateway.Exceptions;
using com.intuit.talredex.applications.adg.RESTGateway.FDPDocSvc.Domain;
using com.intuit.talredex.applications.adg.RESTGateway.FDPDocSvc.Implementation;
using Intuit.Applications.ProSeries.Utils.Encryption;
using com.intuit.talredex.applications.adg.RESTGateway.FDPDocSvc.Interface;
using com.intuit.talredex.applications.adg.RESTGateway.PTGReturnDownload.Domain;
using com.intuit.talredex.applications.adg.RESTGateway.PTGReturnDownload.Implementation;
using com.intuit.talredex.applications.adg.RESTGateway.PTGReturnDownload.Interface;
using Intuit.Applications.ProSeries.Utils.Encryption.Interfaces;

namespace Intuit.Applications.ProSeries.PDFCloud
{
    public interface IDocStorageController
    {
        string StorePDFAndReturnLink(string authHeader, string email);
        void PreparePDFForUpload(string pdfFilePath, string password);
        bool IsPDFBytesOverSizeLimit();
        string GetPDFUploadLimitText();
    }

    public class DocStorageController : IDocStorageController
    {
        //constants
        private const int EXPIRATION_MONTH = 12;
        private const int EXPIRATION_DAY = 31;

        //instance variables
        private string _docServiceHostUrl;
        private string _downloadServiceHostUrl;
        private int _maxPDFSizeInMB;

        private string _PDFFilename;
        /// <summary>
        /// Holds the encrypted PDF for the size check and the upload, and is replaced on each
        /// PreparePDFForUpload call.
        /// </summary>
        private MemoryStream _EncryptedPDFByteStream;
        /// <summary>
        /// Base64 key derived from the password and salt. It encrypts the file and is hashed again
        /// for the share link.
        /// </summary>
        private string _pwKey;
        private int _expirationYear;
        private string _salt;
        private int _encryptCount;

        private IFDPDocSvcGateway docSvcGateway;
        private IPTGReturnDownloadGateway downloadSvcGateway;
        private ICryptoUtil cryptoUtil;

        //Properties
        public IFDPDocSvcGateway DocSvcGateway
        {
            // Created on first read from the doc service host URL, unless a value was assigned
            // through the setter, which is then used instead.
            get
            {
                if (docSvcGateway == null)
                {
                    FDPDocSvcConfiguration configuration = new FDPDocSvcConfiguration(_docServiceHostUrl);
                    docSvcGateway = new FDPDocSvcGateway(configuration);
                }
                return docSvcGateway;
            }
            set { docSvcGateway = value; }
        }

        public IPTGReturnDownloadGateway DownloadSvcGateway
        {
            // Same lazy creation as DocSvcGateway, using the download service host URL.
            get
            {
                if (downloadSvcGateway == null)
                {
                    PTGReturnDownloadSvcConfiguration configuration = new PTGReturnDownloadSvcConfiguration(_downloadServiceHostUrl);
                    downloadSvcGateway = new PTGReturnDownloadGateway(configuration);
                }
                return downloadSvcGateway;
            }
            set { downloadSvcGateway = value; }
        }

        public ICryptoUtil CryptoUtil
        {
            get
            {
                // Built with the encrypt count given to the constructor, so that count is fixed
                // once the helper exists.
                if (cryptoUtil == null)
                {
                    cryptoUtil = new CryptoUtil(_encryptCount);
                }
                return cryptoUtil;
            }
            set { cryptoUtil = value; }
        }

        //constructor
        public DocStorageController(string docServiceHostUrl, string downloadServiceHostUrl, int maxPDFSizeInMB, int expirationYear, string salt, int encryptCount)
        {
            _docServiceHostUrl = docServiceHostUrl;
            _downloadServiceHostUrl = downloadServiceHostUrl;
            _maxPDFSizeInMB = maxPDFSizeInMB;
            _expirationYear = expirationYear;
            _salt = salt;
            _encryptCount = encryptCount;
        }

        public void PreparePDFForUpload(string pdfFilePath, string password)
        {
            _PDFFilename = Path.GetFileName(pdfFilePath);
            // This key encrypts the file; the share link is sent only a hash of it, so the service
            // never holds the key.
            _pwKey = GetHashKey(password);
            // A fresh stream is made on each call, so a second prepare discards the previous
            // encrypted bytes.
            _EncryptedPDFByteStream = new MemoryStream();
            // The file is opened read-only and closed when encryption finishes. A missing path
            // throws here, and the wrapper reports that as an unexpected error.
            using (var pdfByteStream = new FileStream(pdfFilePath, FileMode.Open, FileAccess.Read))
            {
                //Write from the file stream to the mem stream.
                CryptoUtil.encrypt(pdfByteStream, _EncryptedPDFByteStream, _pwKey, _salt);
                // Rewinds the stream so the upload reads the encrypted bytes from the start rather
                // than from the end, where encryption left it.
                _EncryptedPDFByteStream.Position = 0;
            }
        }

        /// <summary>
        /// Both the file key and the share-link hash come from this method, each time with the same
        /// salt.
        /// </summary>
        private string GetHashKey(string password)
        {
            return CryptoUtil.GenBase64Key(password, _salt);
        }

        public bool IsPDFBytesOverSizeLimit()
        {
            // Compares in kilobytes. With a 5 MB limit the bound is 5120 KB, so 5,300,000 bytes
            // (about 5175.8 KB) is over, while exactly 5,242,880 bytes is not. Reads the stream
            // that PreparePDFForUpload filled.
            return ((_EncryptedPDFByteStream.Length / 1024f) > (_maxPDFSizeInMB * 1024f));
        }

        public string GetPDFUploadLimitText()
        {
            // On an int the format string adds no decimals; 5 prints as "5".
            var sizeLimitString = _maxPDFSizeInMB.ToString("0.##");
            return "The PDF of your client's tax return exceeds the maximum size limitation of " + sizeLimitString + "MB and cannot be uploaded through the online service. For tax return files larger than " + sizeLimitString + " MB consider using the client portal feature available in SmartVault for ProSeries.";
        }

        /// <summary>
        /// The two steps run in order, and a blank result from either is treated as a service
        /// failure rather than returned.
        /// </summary>
        public string StorePDFAndReturnLink(string authHeader, string email)
        {
            var url = GetDocUrl(authHeader);
            // A blank document URL becomes SERVICE_DOWN with area GetDocURL and code 201, shown as
            // "Error code: 1 - 201".
            ThrowIfEmpty(url, DocServiceException.PDFCloudAreaCode.GetDocURL, HttpStatusCode.Created);

            var shareLink = GetAccessUrl(url, authHeader, email);
            // A blank share link is handled the same way, with area GetAccessURL and code 200.
            ThrowIfEmpty(shareLink, DocServiceException.PDFCloudAreaCode.GetAccessURL, HttpStatusCode.OK);

            return shareLink;
        }

        private string GetDocUrl(string authHeader)
        {
            try
            {
                // The header is set on the gateway before each upload, so the auth value passed in
                // by the caller is used.
                DocSvcGateway.AuthorizationHeader = authHeader;
                var document = CreateDocumentEntity();
                return DocSvcGateway.uploadDocument(_EncryptedPDFByteStream, document);
            }
            catch (System.TimeoutException e)
            {
                // A timeout has no HTTP status, so 408 is used with area TaxApplication, giving
                // "Error code: 0 - 408".
                var errCode = ((int) HttpStatusCode.RequestTimeout).ToString();
                throw new DocServiceException(DocServiceException.SERVICE_DOWN, DocServiceException.PDFCloudAreaCode.TaxApplication, errCode, e);
            }
            catch (UnauthorizedException e)
            {
                // Only authorization failures get the UNAUTHORIZED message. Server and client
                // errors both show SERVICE_DOWN with their own status code.
                var errCode = ((int)e.StatusCode).ToString();
                throw new DocServiceException(DocServiceException.UNAUTHORIZED, DocServiceException.PDFCloudAreaCode.GetDocURL, errCode, e);
            }
            catch (RequestServerException e)
            {
                var errCode = ((int)e.StatusCode).ToString();
                throw new DocServiceException(DocServiceException.SERVICE_DOWN, DocServiceException.PDFCloudAreaCode.GetDocURL, errCode, e);
            }
            catch (RequestClientException e)
            {
                var errCode = ((int)e.StatusCode).ToString();
                throw new DocServiceException(DocServiceException.SERVICE_DOWN, DocServiceException.PDFCloudAreaCode.GetDocURL, errCode, e);
            }
            catch (System.Exception e)
            {
                // A DocServiceException already built inside the try is passed on unchanged
                // instead of being wrapped again.
                if (e is DocServiceException) throw;
                throw new DocServiceException(DocServiceException.UNEXPECTED_ERROR, e);
            }
        }

        private Document CreateDocumentEntity()
        {
            var document = new Document();
            // The stored document is named after the original file name, without its directory.
            document.commonAttributes = new CommonAttributes(_PDFFilename, "taxReturnReviewDoc");
            document.commonAttributes.is7216 = true;
            return document;
        }

        private string GetAccessUrl(string url, string authHeader, string email)
        {
            // Uses the same error mapping as GetDocUrl but tags failures with area GetAccessURL,
            // except timeouts, which stay TaxApplication.
            try
            {
                DownloadSvcGateway.AuthorizationHeader = authHeader;
                var returnDocumentEntity = CreateReturnDocumentEntity(url, email);
                return DownloadSvcGateway.createAccessUrl(returnDocumentEntity);
            }
            catch (System.TimeoutException e)
            {
                var errCode = ((int)HttpStatusCode.RequestTimeout).ToString();
                throw new DocServiceException(DocServiceException.SERVICE_DOWN, DocServiceException.PDFCloudAreaCode.TaxApplication, errCode, e);
            }
            catch (UnauthorizedException e)
            {
                var errCode = ((int)e.StatusCode).ToString();
                throw new DocServiceException(DocServiceException.UNAUTHORIZED, DocServiceException.PDFCloudAreaCode.GetAccessURL, errCode, e);
            }
            catch (RequestServerException e)
            {
                var errCode = ((int)e.StatusCode).ToString();
                throw new DocServiceException(DocServiceException.SERVICE_DOWN, DocServiceException.PDFCloudAreaCode.GetAccessURL, errCode, e);
            }
            catch (RequestClientException e)
            {
                var errCode = ((int)e.StatusCode).ToString();
                throw new DocServiceException(DocServiceException.SERVICE_DOWN, DocServiceException.PDFCloudAreaCode.GetAccessURL, errCode, e);
            }
            catch (System.Exception e)
            {
                if (e is DocServiceException) throw;
                throw new DocServiceException(DocServiceException.UNEXPECTED_ERROR, e);
            }
        }

        private ReturnDocument CreateReturnDocumentEntity(string url, string email)
        {
            // documentUrl is the URL returned by the upload step.
            var returnDocumentEntity = new ReturnDocument()
            {
                documentUrl = url,
                passwordHash = GetHashKey(_pwKey)
            };
            returnDocumentEntity.addShareEmail(email);
            // Validity ends on December 31 of the configured year. A year outside the DateTime
            // range makes this constructor throw, and GetAccessUrl then wraps that as an
            // unexpected error.
            returnDocumentEntity.setValidTo(new DateTime(_expirationYear, EXPIRATION_MONTH, EXPIRATION_DAY));
            return returnDocumentEntity;
        }

        private void ThrowIfEmpty(string url, DocServiceException.PDFCloudAreaCode area, HttpStatusCode code)
        {
            // Null, empty and whitespace-only values all count as empty.
            if (string.IsNullOrWhiteSpace(url))
            {
                var errCode = ((int)code).ToString();
                throw new DocServiceException(DocServiceException.SERVICE_DOWN, area, errCode, null);
            }
        }
    }
}
