/*
 * Holds the outcome of one import run: a success flag and a message, both fixed by the
 * constructor, plus a cancellation flag that also has a public setter.
 */
namespace Reindexer
{
    public class ImportResult
    {
        private bool success;
        private string message;
        private bool cancelledImport;
        
        public bool CancelledImport
        {
            get { return cancelledImport; }
            set { cancelledImport = value; }
        }
       
        public ImportResult(bool success, string message)
        {
            this.success = success;
            this.message = message;
        }

        /// <summary>
        /// The two-argument constructor leaves the cancellation flag false, so a failed import
        /// never reads as cancelled.
        /// </summary>
        public ImportResult(bool success, string message, bool cancelledImport):this(success,message)
        {
            this.cancelledImport = cancelledImport;
        }

        public bool Success
        {
            get
            {
                return success;
            }
        }

        public string Message
        {
            get
            {
                return message;
            }
        }
    }
}
