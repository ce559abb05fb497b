// Stand-in for the outside shared exceptions library.
using System;

namespace Intuit.Applications.ProSeries.Utils.SharedExceptions
{
    /// <summary>
    /// Keeps the message meant for the user beside the log message, for the caller to show.
    /// </summary>
    public class DisplayableException : Exception
    {
        public DisplayableException(string logMsg, string displayMsg, bool display, Exception inner)
            : base(logMsg, inner)
        {
            DisplayMessage = displayMsg;
            Display = display;
        }

        public string DisplayMessage { get; }

        public bool Display { get; }
    }

    public class UserAbortException : Exception
    {
    }
}
