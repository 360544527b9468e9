using System;

namespace Zallavio.SearchEngine.Web.Design.IMT2.ReaderErrors
{
    /// <summary>
    /// An error of an import (a ReaderException, ZallavioFatalException or
    /// CommunityIndexLimitExceededException), handed to the tool's reader-error listeners.
    /// </summary>
    public class ReaderErrorEventArgs : EventArgs
    {
        public ReaderErrorEventArgs(Exception exception)
        {
            Exception = exception;
        }

        public Exception Exception { get; private set; }
    }
}
