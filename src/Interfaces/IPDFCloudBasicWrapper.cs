/*
 * Declares the dialog launcher and its result, which combines whether upload was requested with
 * whether the do-not-show box was checked.
 */
using System;

namespace Intuit.Applications.ProSeries.PDFCloud.Interfaces
{
    public enum PDFCloudRequestStatus
    {
        PDFCloudRequestedUnCheckDoNotShowMsg,
        PDFCloudRequestedCheckDoNotShowMsg,
        PDFCloudNotRequestedUnCheckDoNotShowMsg,
        PDFCloudNotRequestedCheckDoNotShowMsg
    }

    public interface IPDFCloudBasicWrapper
    {
        PDFCloudRequestStatus LaunchSendPDFInformationDialog(IntPtr parent);
    }
}
