/*
 * Code-behind for a modal dialog. It records whether the user chose to continue with the upload
 * and whether the do-not-show box is checked, then reports both as one status value.
 */
using System;
using System.Windows;
using Intuit.Applications.ProSeries.PDFCloud.Interfaces;

namespace Intuit.Applications.ProSeries.PDFCloud
{
    /// <summary>
    /// Interaction logic for SendPDFInformationDialog.xaml
    /// </summary>
    public partial class SendPDFInformationDialog : Window
    {
        private bool doNotShowChecked;
        /// <summary>
        /// Stays false unless Continue is clicked, so closing the window any other way counts as
        /// not requested.
        /// </summary>
        private bool pdfCloudUploadRequested;
        public SendPDFInformationDialog()
        {
            InitializeComponent();
        }

        public void DisplaySendPDFInformationDialog()
        {
            ShowDialog();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            pdfCloudUploadRequested = false;
            // Each button sets the flag first and then closes, so the flag is already in place
            // when ShowDialog returns.
            Window_Closed(sender, e);
        }

        private void ContinueButton_Click(object sender, RoutedEventArgs e)
        {
            pdfCloudUploadRequested = true;
            Window_Closed(sender, e);
        }

        private void Window_Closed(Object sender, EventArgs e)
        {
            Close();
        }

        private void DoNotShowCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            doNotShowChecked = true;
        }

        private void DoNotShowCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            doNotShowChecked = false;
        }

        /// <summary>
        /// Read after ShowDialog returns. Each of the four flag combinations maps to exactly one
        /// status.
        /// </summary>
        public PDFCloudRequestStatus GetPDFCloudRequestStatus()
        {
            if (pdfCloudUploadRequested && doNotShowChecked)
                return PDFCloudRequestStatus.PDFCloudRequestedCheckDoNotShowMsg;
            if (pdfCloudUploadRequested && !doNotShowChecked)
                return PDFCloudRequestStatus.PDFCloudRequestedUnCheckDoNotShowMsg;
            if (!pdfCloudUploadRequested && doNotShowChecked)
                return PDFCloudRequestStatus.PDFCloudNotRequestedCheckDoNotShowMsg;
            return PDFCloudRequestStatus.PDFCloudNotRequestedUnCheckDoNotShowMsg;
        }
    }
}
