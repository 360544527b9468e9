using System;

namespace Zallavio.SearchEngine.Web.ConfigurationEditor
{
    /// <summary>
    /// A value typed into an editor cannot be read as the type of its setting.
    /// </summary>
    public class UnableToParseException : Exception
    {
        public UnableToParseException(string message)
            : base(message)
        {
        }
    }
}
