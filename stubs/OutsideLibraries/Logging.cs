// Stand-in for the outside logging library: writes the class name and message to the trace.
using System;
using System.Diagnostics;

namespace Intuit.Applications.ProSeries.Utils.Logging
{
    public interface ILogWrapper
    {
        void Debug(string message);
        void Error(Exception exception);
    }

    public class LogWrapper : ILogWrapper
    {
        private readonly string _ClassName;

        public LogWrapper(string className)
        {
            _ClassName = className;
        }

        public void Debug(string message)
        {
            Trace.WriteLine(_ClassName + ": " + message);
        }

        public void Error(Exception exception)
        {
            Trace.WriteLine(_ClassName + ": " + exception);
        }
    }
}
