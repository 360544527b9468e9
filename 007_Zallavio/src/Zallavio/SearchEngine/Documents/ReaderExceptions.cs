using System;
using System.Net;

namespace Zallavio.SearchEngine.Documents
{
    /// <summary>
    /// One document could not be read during an import or a sample.
    /// </summary>
    public class ReaderExceptionOccurredEventArgs : EventArgs
    {
        public ReaderExceptionOccurredEventArgs(Uri uri, Exception exception)
        {
            Uri = uri;
            Exception = exception;
        }

        public Uri Uri { get; private set; }

        /// <summary>
        /// What went wrong.
        /// </summary>
        public Exception Exception { get; private set; }

        /// <summary>
        /// The web error, when the document was requested over the web; else null.
        /// </summary>
        public WebException WebException
        {
            get { return Exception as WebException; }
        }
    }

    /// <summary>
    /// A source of an import cannot be read.
    /// </summary>
    public class ReaderException : Exception
    {
        public ReaderException(string message, Exception inner)
            : base(message, inner)
        {
        }
    }

    /// <summary>
    /// The start address of a website cannot be read.
    /// </summary>
    public class StartUrlCannotBeReadException : ReaderException
    {
        public StartUrlCannotBeReadException(string message, Exception inner)
            : base(message, inner)
        {
        }
    }
}
