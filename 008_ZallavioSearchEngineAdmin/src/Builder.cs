using Zallavio.SearchEngine.Index;
using System;

namespace Zallavio.SearchEngine.Admin
{
    /// <summary>
    /// Completes the building of a Document Index.
    /// </summary>
    public class Builder
    {
        /// <summary>
        /// Closes the given index.
        /// </summary>
        /// <param name="docIndex"></param>
        public void Build(DocumentIndex docIndex)
        {
            // Building here consists only of closing the given index.
            docIndex.Close();

        }

    }
}
