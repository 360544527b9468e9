namespace IndexTransportCore
{
    /// <summary>
    /// A remote copy of an index directory (an FTP folder or a plain folder).
    /// </summary>
    public interface IRemoteSource
    {
        /// <summary>
        /// The names of the remote files.
        /// </summary>
        string[] GetRemoteIndexDirectoryList();

        /// <summary>
        /// Sends the local index files but those named in existingSlices (null: all); true when
        /// every file went.
        /// </summary>
        bool Upload(string[] existingSlices);

        /// <summary>
        /// Fetches the named remote files into the local index directory.
        /// </summary>
        bool Download(string[] filesToGet);

        /// <summary>
        /// Removes the named remote files.
        /// </summary>
        bool Delete(string[] files);
    }
}
