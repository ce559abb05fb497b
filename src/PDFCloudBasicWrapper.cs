/*
 * Shows the informational dialog modally over a native window and returns what the user chose.
 */
using System;
using System.Resources;
using System.Windows;
using Intuit.Applications.ProSeries.PDFCloud.Interfaces;
using Intuit.Applications.ProSeries.Utils.Logging;
using Intuit.Applications.ProSeries.Utils.SharedExceptions;


namespace Intuit.Applications.ProSeries.PDFCloud
{
    public class PDFCloudBasicWrapper : IPDFCloudBasicWrapper
    {
        public PDFCloudRequestStatus LaunchSendPDFInformationDialog(IntPtr parent)
        {
            var dialog = new SendPDFInformationDialog();
            var wih = new System.Windows.Interop.WindowInteropHelper(dialog);
            // Setting the owner through the interop helper ties the WPF dialog to the native
            // parent handle, so it stays above that window.
            wih.Owner = parent;
            dialog.DisplaySendPDFInformationDialog();
            return dialog.GetPDFCloudRequestStatus();
        }
    }
}
