/*
 * Moves index files between a local index directory and a target directory on the file system,
 * serving as a directory-based remote source. The constructor fixes both paths and the log
 * delegate, and every operation resolves names against them. Listing, deleting and downloading
 * work on flat file names in the target directory. Uploading copies the index directory into the
 * target recursively, skipping some names and retrying locked files.
 */
using System;
using System.IO;
using System.Threading;
using IndexModel = Zallavio.SearchEngine.Web.Design.IMT2.IndexModel;
using Logger = Zallavio.SearchEngine.Web.IndexManagerTool2.Content.Publish.Republisher.Logger;

namespace RemoteIndexTransfer
{
    class DirectoryIndexTransport : IndexTransportCore.IRemoteSource
    {
        /// <summary>
        /// The target directory plays the remote side; indexDirectory is the local index that
        /// Download fills and Upload reads.
        /// </summary>
        private string targetDirectory;
        private string indexDirectory;
        private IndexModel.OneStringDelegate log;

        public DirectoryIndexTransport(string indexDirectory, string path, IndexModel.OneStringDelegate logger)
        {
            this.targetDirectory = path;
            this.indexDirectory = indexDirectory;
            this.log = logger;
        }

        public string[] GetRemoteIndexDirectoryList()
        {
            // Only file names are returned, without their paths, and subfolders are not listed.
            return Array.ConvertAll(Directory.GetFiles(targetDirectory), Path.GetFileName);
        }


        public bool Delete(string[] files)
        {
            try {
                foreach (var file in files)
                {
                    // The first failing delete ends the loop and returns false; files deleted
                    // before it stay deleted.
                    File.Delete(Path.Combine(targetDirectory, file));
                }

                return true;
            } catch (Exception) {
                return false;
            }

        }

        public bool Download(string[] filesToGet)
        {
            try {
                foreach (var file in filesToGet)
                {
                    // Any path in a requested name is dropped, so "x\a.idx" is read from
                    // targetDirectory\a.idx and overwrites indexDirectory\a.idx.
                    File.Copy(Path.Combine(targetDirectory, Path.GetFileName(file)), Path.Combine(indexDirectory, Path.GetFileName(file)), true);
                }

                return true;
            } catch (Exception) {
                return false;
            }
        }

        /// <summary>
        /// Uploads the files.
        /// </summary>
        /// <returns>True if there are no errors when uploading.</returns>
        public bool Upload(string[] existingSlices)
        {

            try
            {
                // The target path is also passed as rootTarget, which controls whether
                // subdirectories are copied.
                CopyIndexDirectory(indexDirectory, targetDirectory, log, existingSlices, targetDirectory);
                return true;
            }
            catch (Exception ex)
            {
                // The exception is logged and rethrown, so this method returns true or throws,
                // never false.
                log("Error Occurred: " + ex.Message + "\n\n" + ex.StackTrace);
                throw;
            }
        }

        /// <summary>
        /// Copies the directory tree, retrying each file copy.
        /// </summary>
        public static void CopyIndexDirectory(string srcDirectory,
                               string tgtDirectory,
                               IndexModel.OneStringDelegate log,
                               string[] existingSlices,
                               string rootTarget)
        {
            // A trailing backslash is trimmed so that "C:\idx\" and "C:\idx" compare equal below;
            // copying a folder onto itself returns without copying anything.
            if (srcDirectory.EndsWith("\\"))
                srcDirectory = srcDirectory.Substring(0, srcDirectory.Length - 1);
            if (tgtDirectory.EndsWith("\\"))
                tgtDirectory = tgtDirectory.Substring(0, tgtDirectory.Length - 1);
            if (srcDirectory.ToLower() == tgtDirectory.ToLower())
                return;

            DirectoryInfo directory = new DirectoryInfo(srcDirectory);
            int attempts = 0;
	        bool retry = true;
            foreach (System.IO.FileSystemInfo fs in directory.GetFileSystemInfos())
            {
                // Folders and files named "bin" or starting with "app_" are skipped, along with the
                // log file.
                if ((fs.Name.ToLower() != "bin"
                    && !fs.Name.ToLower().StartsWith("app_")
                    && !fs.FullName.ToLower().Contains(Logger.LogFileName.ToLower())))
                {
                    string target = Path.Combine(tgtDirectory, fs.Name);

                    // Names are matched exactly and case-sensitively against existingSlices at
                    // every depth, and a match skips a folder as well as a file.
                    if (existingSlices == null || Array.IndexOf(existingSlices, Path.GetFileName(fs.FullName)) == -1)
                    {
                        if (fs is FileInfo)
                        {
                            attempts = 0;
	                        retry = true;
                            // Up to 20 tries, 100 ms apart, for files that are briefly locked. If
                            // every try fails, the copy stops and Upload fails.
                            while (retry && attempts++ < 20)
                            {
	                            try
	                            {
		                            log("Copying " + fs.Name);
		                            File.Copy(fs.FullName, target, true);
		                            retry = false;
	                            }
	                            catch (Exception e)
	                            {
		                            // On the twentieth failed try the exception is rethrown
		                            // instead of retried.
		                            if (attempts >= 20)
		                                throw;
		                            log("Retrying copy of file " + fs.Name + ": " + e.Message);
		                            Thread.Sleep(100);
		                            retry = true;
	                            }
                            }
                        }
                        else if (Path.GetDirectoryName(srcDirectory.ToLower()) != Path.GetDirectoryName(rootTarget.ToLower()))
                        {
                            // The subfolder is created before the recursive call so that File.Copy
                            // has a target folder to write into.
                            Directory.CreateDirectory(target);
                            CopyIndexDirectory(fs.FullName,
                                    target, log, existingSlices, rootTarget);
                        }
                    }
                }
            }
        }
    }
}
