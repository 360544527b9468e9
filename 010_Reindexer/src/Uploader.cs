/*
 * Moves index files between the local index directory and one FTP directory: it lists remote
 * names, deletes remote files, and uploads or downloads a batch one file at a time. Upload and
 * Download start the first async transfer, and each completion handler starts the next one,
 * advancing filePtr. The calling thread polls once a second until filePtr passes the end or a
 * transfer fails, and gives up after 3600 polls. Both batch methods and their handlers share
 * files, filePtr, request and the success flags, so one batch must finish before the next starts.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Threading;
using System.Net.Mail;

namespace Reindexer
{
    public class Uploader
    {
        private string uploadFtpUrl;
        private string indexDirectory;
        private string uploadFtpUsername;
        private string uploadFtpPassword;
        private Logger logger;

        public Uploader(string uploadFtpUrl, string indexDirectory, string uploadFtpUsername, string uploadFtpPassword, Logger logger)
        {
            // Ensures the base URL ends with a slash, so file names can be appended to it
            // directly.
            if (!uploadFtpUrl.EndsWith("/")) uploadFtpUrl += "/";
            this.uploadFtpUrl = uploadFtpUrl;
            this.indexDirectory = indexDirectory;
            this.uploadFtpUsername = uploadFtpUsername;
            this.uploadFtpPassword = uploadFtpPassword;            
            this.logger = logger;
        }

        public string[] GetRemoteIndexDirectoryList()
        {
            FtpWebResponse response = null;
            try
            {
                string result = "";
                FtpWebRequest directoryListRequest = (FtpWebRequest)WebRequest.Create(uploadFtpUrl);
                directoryListRequest.Credentials = new NetworkCredential(uploadFtpUsername, uploadFtpPassword);
                // NLST returns bare names, one per CRLF-separated line; the split drops empty
                // entries.
                directoryListRequest.Method = "NLST";
                response = (FtpWebResponse)directoryListRequest.GetResponse();
                using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                {
                    result = reader.ReadToEnd();
                }
                return result.Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
            }
            catch (Exception e)
            {
                logger.Log("Exception: " + e.Message + "\r\n" + e.StackTrace);
                // Null marks a failed listing, as distinct from an empty array for an empty
                // directory.
                return null;
            }
            finally
            {
                if (response != null) response.Close();
            }
        }

        /// <summary>
        /// Exact, case-sensitive comparison of names.
        /// </summary>
        private bool IsInStringArray(string item, string[] array)
        {
            foreach (string s in array)
            {
                if (s == item) return true;
            }
            return false;
        }

        public bool Delete(string[] files)
        {
            FtpWebRequest request = null;
            FtpWebResponse response = null;
            try
            {
                // Delete reuses the upload flag and never changes it after this line, so it
                // returns true unless a request throws.
                uploadSuccess = true;
                
                foreach (string file in files)
                {
                    request = (FtpWebRequest)WebRequest.Create(uploadFtpUrl + file);
                    request.Credentials = new NetworkCredential(uploadFtpUsername, uploadFtpPassword);
                    request.Method = WebRequestMethods.Ftp.DeleteFile;
                    // A failed delete throws, which ends the loop; the files after it are not
                    // attempted.
                    response = (FtpWebResponse)request.GetResponse();

                    logger.Log("Delete " + file + " status: " + response.StatusDescription);
                    response.Close();
                }

                return uploadSuccess;
            }
            catch (Exception e)
            {
                logger.Log("Exception: " + e.Message + "\r\n" + e.StackTrace);
                return false;
            }
            finally
            {
                if (response != null) response.Close();
            }
        }

        public bool Upload(string[] existingSlices)
        {
            try
            {
                // Reset before the chain starts, because the poll loop stops as soon as this flag
                // is false.
                uploadSuccess = true;
                
                request = new WebClient();
                request.Credentials = new NetworkCredential(uploadFtpUsername, uploadFtpPassword);
                request.UploadProgressChanged += new UploadProgressChangedEventHandler(request_UploadProgressChanged);
                request.UploadFileCompleted += new UploadFileCompletedEventHandler(request_UploadFileCompleted);
                files = Directory.GetFiles(indexDirectory);
                filePtr = -1;
                
                List<string> filesToUpload = new List<string>(20);
                foreach (string f in files)
                {
                    // Skips local files whose names are already remote slices, and any file ending
                    // in .dll, matched case-insensitively.
                    if (!IsInStringArray(Path.GetFileName(f), existingSlices) && !f.ToLower().EndsWith(".dll"))
                    {
                        filesToUpload.Add(f);
                    }
                }
                files = filesToUpload.ToArray();

                // Moves a file named slices to the last position so it is uploaded after every
                // other file. For example, [a, slices, b] becomes [a, b, slices]. If it is already
                // last, nothing moves.
                for (int i = 0; i < files.Length; i++)
                {                    
                    if (Path.GetFileName(files[i]) == "slices" && i < files.Length - 1)
                    {
                        string f = files[files.Length-1];
                        files[files.Length - 1] = files[i];
                        files[i] = f;
                        break;
                    }
                }

                // Starts the first transfer; request_UploadFileCompleted starts each later one.
                UploadNextFile();
                
                // 3600 polls of one second each, about an hour for the whole batch.
                int timeout = 3600;
                // The loop ends after the last completion, or when a failure stops the chain.
                while (filePtr < files.Length && uploadSuccess)
                {
                    System.Threading.Thread.Sleep(1000);
                    if (--timeout == 0)
                    {
                        logger.Log("The ftp upload has timed out!");
                        return false;
                    }
                }

                // With an empty list, UploadNextFile starts nothing and filePtr becomes 0, so the
                // loop is skipped and true is returned.
                return uploadSuccess;
            }
            catch (Exception e)
            {
                logger.Log("Exception: " + e.Message + "\r\n" + e.StackTrace);
                return false;
            }
            finally
            {
                // Runs on every exit, including a timeout.
                if (request != null) request.Dispose();
            }
        }

        private void request_UploadFileCompleted(object sender, UploadFileCompletedEventArgs e)
        {
            // Each completion overwrites the flag with this file's result, so it reflects the
            // latest transfer.
            uploadSuccess = !e.Cancelled && e.Error == null;
            UploadNextFile();
        }

        private void UploadNextFile()
        {            
            // The chain stops at the first failure, which also ends the poll loop.
            if (++filePtr < files.Length && uploadSuccess)
            {
                // The remote name is the local file name appended to the base URL.
                string url = uploadFtpUrl + Path.GetFileName(files[filePtr]);
                logger.Log("Uploading " + files[filePtr] + " to " + url);
                request.UploadFileAsync(new Uri(url), files[filePtr]);
            }
        }

        /// <summary>
        /// Shared by the upload and download progress handlers, so each handler logs only when the
        /// percentage differs from the last value logged.
        /// </summary>
        private int lastPercent;
        void request_UploadProgressChanged(object sender, UploadProgressChangedEventArgs e)
        {
            // Logs multiples of 20 once each in a run, for example 0, 20, 40, 60, 80 and 100.
            if ((e.ProgressPercentage % 20) == 0 && e.ProgressPercentage != lastPercent)
            {
                logger.Log("\t\t" + e.ProgressPercentage + "% uploaded.");
                lastPercent = e.ProgressPercentage;
            }
        }
                
        /// <summary>
        /// The batch in transfer. Upload fills it with filtered local paths; Download stores the
        /// remote names it is given.
        /// </summary>
        private string[] files;
        /// <summary>
        /// Index of the file in flight. It starts at -1 and equals files.Length once the chain has
        /// passed the last file.
        /// </summary>
        private int filePtr;
        private WebClient request;
        private bool uploadSuccess;
        private bool downloadSuccess;
        
        public bool Download(string[] filesToGet)
        {
            try
            {
                files = filesToGet;
                // Reset before the chain starts, because the poll loop stops as soon as this flag
                // is false.
                downloadSuccess = true;
                
                request = new WebClient();
                request.Credentials = new NetworkCredential(uploadFtpUsername, uploadFtpPassword);
                request.DownloadProgressChanged += new DownloadProgressChangedEventHandler(request_DownloadProgressChanged);
                request.DownloadFileCompleted += new AsyncCompletedEventHandler(request_DownloadFileCompleted);
                filePtr = -1;
                DownloadNextFile();

                // Same limit as Upload: 3600 one-second polls for the whole batch.
                int timeout = 3600;
                while (filePtr < files.Length && downloadSuccess)
                {
                    System.Threading.Thread.Sleep(1000);
                    if (--timeout == 0)
                    {
                        logger.Log("The ftp download has timed out!");
                        return false;
                    }
                }

                return downloadSuccess;
            }
            catch (Exception e)
            {
                logger.Log("Exception: " + e.Message + "\r\n" + e.StackTrace);
                return false;
            }
            finally
            {
                if (request != null) request.Dispose();
            }
        }

        private void DownloadNextFile()
        {
            if (++filePtr < files.Length && downloadSuccess)
            {
                string url = uploadFtpUrl + Path.GetFileName(files[filePtr]);
                logger.Log("Downloading " + url);
                // Saves into the index directory under the same name the file has on the server.
                request.DownloadFileAsync(new Uri(url), Path.Combine(indexDirectory, files[filePtr]));
            }
        }

        private void request_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            // A failed or cancelled file leaves downloadSuccess false, so DownloadNextFile starts
            // nothing and Download returns false.
            downloadSuccess = !e.Cancelled && e.Error == null;            
            DownloadNextFile();
        }
        
        void request_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            // Logs multiples of 10, skipping a percentage equal to the last one logged.
            if ((e.ProgressPercentage % 10) == 0 && e.ProgressPercentage != lastPercent)
            {
                logger.Log("\t\t" + e.ProgressPercentage + "% downloaded.");
                lastPercent = e.ProgressPercentage;
            }
        }
    }
}
