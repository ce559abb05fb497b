// Uploads a PDF through the library and prints its share link.
// Usage: UploadExample <document service URL> <download service URL> <sign-in> <PDF path> <password> <email>
using System;
using Intuit.Applications.ProSeries.PDFCloud;

namespace UploadExample
{
    public static class Program
    {
        private const int MAX_PDF_SIZE_IN_MB = 5;
        private const string SALT = "example-salt";
        private const int ENCRYPT_COUNT = 10000;

        public static int Main(string[] args)
        {
            if (args.Length != 6)
            {
                Console.Error.WriteLine("Usage: UploadExample <document service URL> <download service URL> <sign-in> <PDF path> <password> <email>");
                return 2;
            }
            var wrapper = new DocServiceWrapper(args[0], args[1], args[2], MAX_PDF_SIZE_IN_MB, DateTime.Today.Year, SALT, ENCRYPT_COUNT);
            try
            {
                Console.WriteLine(wrapper.StorePDFAndReturnLink(args[3], args[4], args[5], IntPtr.Zero));
                return 0;
            }
            catch (DocServiceException e)
            {
                Console.Error.WriteLine(e.DisplayMessage);
                return 1;
            }
        }
    }
}
