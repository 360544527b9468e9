using System;

namespace Zallavio.SearchEngine
{
    /// <summary>
    /// An import failed in a way that stops it.
    /// </summary>
    public class ZallavioFatalException : Exception
    {
        public ZallavioFatalException(string message, Exception inner)
            : base(message, inner)
        {
        }
    }

    /// <summary>
    /// The edition's document limit is reached.
    /// </summary>
    public class CommunityIndexLimitExceededException : Exception
    {
        public CommunityIndexLimitExceededException(string message)
            : base(message)
        {
        }
    }
}
