/*
 * Holds the outcome of an import. The success flag and message are fixed at construction, and the
 * cancelled flag can also be set later.
 */
namespace Zallavio.SearchEngine.Web.IndexManagerTool2.Content.Publish.Republisher
{
    public class ImportResult
    {
        bool _success;
        string _message;
        bool _cancelledImport;

        public bool CancelledImport
        {
            get => _cancelledImport;
            set => _cancelledImport = value;
        }

        public ImportResult(bool success, string message)
        {
            this._success = success;
            this._message = message;
        }

        /// <summary>
        /// Chains to the two-argument constructor; without this overload CancelledImport stays
        /// false.
        /// </summary>
        public ImportResult(bool success, string message, bool cancelledImport): this(success, message)
        {
            this._cancelledImport = cancelledImport;
        }

        public bool Success { get => _success; }
        public string Message { get => _message; }
    }
}
