using System;
using System.Collections.Generic;
using System.IO;

namespace Reindexer
{
    /// <summary>
    /// Keeps the local index directory in line with the FTP server before indexing. It also lists
    /// the numbered slice files already on the server.
    /// </summary>
    public class Synchronizer
    {
        private Uploader uploader;
        private string indexDirectory;
        private Logger logger;
        private bool haveCheckedInit = false;
        private string[] remoteFiles;
        private bool needFullDownload = true;
        
        public Synchronizer(Uploader uploader, string indexDirectory, Logger logger)
        {
            this.uploader = uploader;
            this.indexDirectory = indexDirectory;
            this.logger = logger;
        }

        /// <summary>
        /// Returns true only when every remote file name is present locally; it stops at the first
        /// one that is missing. It returns true for an empty remote list, and it fails if the
        /// listing returned null. The remote listing is cached for Synch and GetExistingSlices.
        /// </summary>
        public bool CheckInitialSynch()
        {
            logger.Log("Checking files on server");
            remoteFiles = uploader.GetRemoteIndexDirectoryList();
            string[] localFiles = Directory.GetFiles(indexDirectory);
            logger.Log(remoteFiles.Length + " files remotely and " + localFiles.Length + " locally - comparing...");            
            
            bool foundLocally = true;                        
            foreach (string remoteFile in remoteFiles)
            {
                foundLocally = false;
                foreach (string localFile in localFiles)
                {
                    if (Path.GetFileName(localFile) == remoteFile)
                    {
                        foundLocally = true;
                    }
                }
                if (!foundLocally)
                {
                    logger.Log(remoteFile + " is not present locally.");
                    break;
                }
            }
            haveCheckedInit = true;
            // When everything is present locally, only the XML files are fetched again. Otherwise
            // everything is downloaded.
            needFullDownload = !foundLocally;
            return foundLocally;
        }

        public bool Synch()
        {
            // The remote listing is fetched lazily if CheckInitialSynch has not been called.
            if (!haveCheckedInit) CheckInitialSynch();
            // An empty server, for example on the first run, counts as a successful sync.
            if (remoteFiles == null || remoteFiles.Length == 0)
            {
                logger.Log("No files on the server to download");
                return true;
            }
            if (needFullDownload)
            {
                logger.Log("Downloading all existing index files.");
                return uploader.Download(remoteFiles);
            }
            else
            {
                logger.Log("Downloading only XML index files, to ensure correctness.");
                List<string> xmlIndexFiles = new List<string>(10);
                foreach (string remoteFile in remoteFiles)
                {
                    if (remoteFile.ToLowerInvariant().EndsWith(".xml")) xmlIndexFiles.Add(remoteFile);
                }                
                return uploader.Download(xmlIndexFiles.ToArray());
            }
        }

        /// <summary>
        /// Slices are remote files whose name without its extension parses as an int, for example
        /// "12.cfs". Other index files are excluded.
        /// </summary>
        public string[] GetExistingSlices()
        {
            if (!haveCheckedInit) CheckInitialSynch();
            int ignore;
            List<string> existingSlices = new List<string>(10);
            foreach (string remoteFile in remoteFiles)
            {                
                if (int.TryParse(Path.GetFileNameWithoutExtension(remoteFile), out ignore)) existingSlices.Add(remoteFile);
            }            
            return existingSlices.ToArray();
        }
    }
}
