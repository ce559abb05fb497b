/*
 * Entry point for uploading a PDF. It has a document storage controller prepare and encrypt the
 * file, rejects files over the size limit or calls made without an auth header, then runs the
 * network upload under a waiting dialog and returns the share link. Each failure is recorded as an
 * exception, logged and rethrown from the finally block, so callers get either a link or an
 * exception.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Resources;
using System.Windows.Interop;
using Intuit.Applications.ProSeries.Utils.Logging;
using Intuit.Applications.ProSeries.Utils.SharedExceptions;
using Intuit.Applications.ProSeries.Utils.UI;
using Intuit.Applications.ProSeries.Utils.UI.Interfaces;
using com.intuit.talredex.applications.adg.RESTGateway.Exceptions;


namespace Intuit.Applications.ProSeries.PDFCloud
{
    public interface IDocServiceWrapper
    {
        string StorePDFAndReturnLink(string pdfFilePath, string password, string email, IntPtr parent);
    }

    public class DocServiceWrapper : IDocServiceWrapper
    {
        private static string _ClassName = typeof(DocServiceWrapper).Name;

        private string authHeader;
        private IDocStorageController docStorageController;
        private ILogWrapper _Logger;
        private IDialogPresenter dialogPresenter;
        public DocServiceWrapper(string docServiceHostUrl, string downloadServiceHostUrl, string auth, int maxPDFSizeInMB, int expirationYear, string salt, int encryptCount)
        {
            authHeader = auth;
            docStorageController = new DocStorageController(docServiceHostUrl, downloadServiceHostUrl, maxPDFSizeInMB, expirationYear, salt, encryptCount);
            _Logger = new LogWrapper(_ClassName);
            dialogPresenter = new DialogPresenter();
        }

        /// <summary>
        /// Chains to the public constructor, so the real controller, logger and presenter are built
        /// first and then replaced by the supplied ones.
        /// </summary>
        internal DocServiceWrapper(string docServiceHostUrl, string downloadServiceHostUrl, string auth, int maxPDFSizeInMB, int expirationYear, string salt, int encryptCount,
                IDocStorageController dscStub, ILogWrapper logStub, IDialogPresenter dialogStub) : this(docServiceHostUrl, downloadServiceHostUrl, auth, maxPDFSizeInMB, expirationYear, salt, encryptCount)
        {
            docStorageController = dscStub;
            _Logger = logStub;
            dialogPresenter = dialogStub;
        }

        public string StorePDFAndReturnLink(string pdfFilePath, string password, string email, IntPtr parent)
        {
            Exception exceptionOccurred = null;
            string link = null;
            // Order matters here. The size check reads the encrypted stream that
            // PreparePDFForUpload fills, and both the size and auth checks run before any network
            // call, so an oversized file is reported even when the user is not signed in.
            try
            {
                _Logger.Debug("Starting docStoragecontroller.PreparePDFForUpload.");
                docStorageController.PreparePDFForUpload(pdfFilePath, password);

                _Logger.Debug("Starting docStoragecontroller.IsPDFBytesOverSizeLimit check.");
                if (docStorageController.IsPDFBytesOverSizeLimit())
                {
                    exceptionOccurred = new DocServiceException(docStorageController.GetPDFUploadLimitText(), null);
                    throw exceptionOccurred;
                }

                _Logger.Debug("Checking AuthHeader.");
                if (string.IsNullOrWhiteSpace(authHeader))
                {
                    exceptionOccurred = new DocServiceException(DocServiceException.BAD_AUTH_HEADER, null);
                    throw exceptionOccurred;
                }
                
                _Logger.Debug("Starting StorePDFAndReturnLinkParagraph.");
                // The upload and share-link calls run inside the waiting dialog, owned by the
                // parent handle. The dialog returns object, and a result that is not a string
                // becomes null.
                link = dialogPresenter.DisplayWaitingDialog(() => docStorageController.StorePDFAndReturnLink(authHeader, email), parent) as string;
            }
            catch (DocServiceException)
            {
                //Keeps the general Exception handler from wrapping it; a recorded exception is thrown by the finally block.
            }
            catch (UserAbortException u)
            {
                // A user abort is rethrown unchanged rather than wrapped.
                exceptionOccurred = u;
            }
            catch (AggregateException aggregateExc)
            {
                // The first inner exception is unwrapped and rethrown as is, without the
                // UNEXPECTED_ERROR wrapping below.
                exceptionOccurred = aggregateExc.InnerException;
            }
            catch (Exception e)
            {
                // Anything else is wrapped so the user sees the generic unexpected-error text, and
                // the original is kept as the inner exception.
                exceptionOccurred = new DocServiceException(DocServiceException.UNEXPECTED_ERROR, e);
            }
            finally
            {
                // Because of this throw, link is returned only when no exception was recorded.
                if (exceptionOccurred != null)
                {
                    _Logger.Error(exceptionOccurred);
                    throw exceptionOccurred;
                }
            }
            return link;         
        }

    }
}
