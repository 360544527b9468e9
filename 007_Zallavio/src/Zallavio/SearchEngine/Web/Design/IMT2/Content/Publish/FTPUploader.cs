using System;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Threading;
using Logger = Zallavio.SearchEngine.Web.IndexManagerTool2.Content.Publish.Republisher.Logger;

namespace Zallavio.SearchEngine.Web.Design.IMT2.Content.Publish
{
	/// <summary>
	/// Sends index files to an FTP folder one at a time with WebClient, and can fetch named files
	/// back; each transfer starts from the completion handler of the previous one.
	/// </summary>
	public class FTPUploader : IndexTransportCore.IRemoteSource
	{
		private readonly string url;
		private readonly string directory;
		private readonly string username;
		private readonly string password;
		private readonly IndexModel.OneStringDelegate logger;
		private string[] filesToUpload;
		private int nextFile;
		private WebClient client;
		private bool UploadIsOk;
		private bool DownloadIsOk;
		private int previousPercentage;

		/// <summary>
		/// A trailing slash is added so that file names can be appended directly to the URL.
		/// </summary>
		public FTPUploader(string uploadFtpUrl, string indexDirectory, string uploadFtpUsername, string uploadFtpPassword, IndexModel.OneStringDelegate logger)
		{
			// Should end with "/"
			if (!uploadFtpUrl.EndsWith("/"))
				uploadFtpUrl += "/";

			this.url = uploadFtpUrl;
			this.directory = indexDirectory;
			this.username = uploadFtpUsername;
			this.password = uploadFtpPassword;
			this.logger = logger;
		}

		/// <summary>
		/// Compares names exactly, so a difference in case counts as a different file.
		/// </summary>
		private bool fileIsPresent(string fileName, string[] existingSlices)
		{
			foreach (string existingSlice in existingSlices)
				if (existingSlice == fileName)
				    return true;

		    return false;
		}

		/// <summary>
		/// Lists the remote file names (NLST); null when the listing fails.
		/// </summary>
		public string[] GetRemoteIndexDirectoryList()
		{
			try
			{
				FtpWebRequest request = (FtpWebRequest)WebRequest.Create(url);
				request.Credentials = new NetworkCredential(username, password);
				request.Method = WebRequestMethods.Ftp.ListDirectory;
				using (WebResponse response = request.GetResponse())
				using (StreamReader reader = new StreamReader(response.GetResponseStream()))
					return reader.ReadToEnd().Split(new string[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);
			}
			catch (Exception ex)
			{
				logger("Error Occurred: " + ex.Message);
				return null;
			}
		}

		/// <summary>
		/// Deletes the named remote files; false at the first that fails.
		/// </summary>
		public bool Delete(string[] files)
		{
			try
			{
				foreach (string file in files)
				{
					FtpWebRequest request = (FtpWebRequest)WebRequest.Create(url + Path.GetFileName(file));
					request.Credentials = new NetworkCredential(username, password);
					request.Method = WebRequestMethods.Ftp.DeleteFile;
					request.GetResponse().Close();
					logger("Deleted " + file);
				}
				return true;
			}
			catch (Exception ex)
			{
				logger("Error Occurred: " + ex.Message);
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
				// sets UploadIsOk to true 
				UploadIsOk = true;

				// Setups the client
				client = new WebClient();
				client.Credentials = new NetworkCredential(username, password);
			    client.UploadProgressChanged += ClientUploadProgressChanged;
			    client.UploadFileCompleted += ClientUploadFileCompleted;

			    // Gets the list of files to upload
			    filesToUpload = Directory.GetFiles(directory);
			    // Starts at -1 because UploadNextFile increments before use, so the first file
			    // sent is index 0.
			    nextFile = -1;

				// Uploads the files, the "MasterUpdate" file goes last.
				System.Collections.Generic.List<string> list = new System.Collections.Generic.List<string>(20);
				foreach(string file in filesToUpload)
				{
					// With a null list every file is a candidate; otherwise a file is skipped when
					// its bare name is already present remotely.
					if (existingSlices == null || !fileIsPresent(Path.GetFileName(file), existingSlices))
					{
						if (!file.ToLower().EndsWith(".vshost.exe") &&
						    !file.ToLower().Contains(Logger.LogFileName.ToLower()))
						{
							list.Add(file);
						}
					}
				}

				filesToUpload = list.ToArray();
				for (int i = 0; i < filesToUpload.Length; i++)
				{
					// Swaps MasterUpdate.srh into the last slot so it is sent after everything
					// else; e.g. with four files and MasterUpdate at index 1, indexes 1 and 3
					// trade places.
					if (Path.GetFileName(filesToUpload[i]) == "MasterUpdate.srh" && i < filesToUpload.Length - 1)
					{
						string lastFile = filesToUpload[filesToUpload.Length - 1];
						filesToUpload[filesToUpload.Length - 1] = filesToUpload[i];
						filesToUpload[i] = lastFile;
						break;
					}
				}
				// Only the first file is started here; each later one is chained from
				// ClientUploadFileCompleted.
				UploadNextFile();

				// waits until done for  60 mins, since this method is sync
				int counter = 3600;
				// The loop ends when nextFile passes the end, which happens one call after the
				// last file completes, or when a transfer fails.
				while (nextFile < filesToUpload.Length && UploadIsOk)
				{
					// sleep
					Thread.Sleep(1000);

					// Cancels timeout if there is no response after 60mins
					counter--;
					// 3600 one-second sleeps gives a limit of about an hour for the whole batch,
					// not for each file.
					if (counter == 0)
					{
						logger("Error Occurred: Transfer timed-out on FTP Upload.");
						return false;
					}
				}

				// Returns if the files are uploaded or not
				return UploadIsOk;
			}
			catch(Exception ex)
			{
				logger("Error Occurred: " + ex.Message + "\n\n" + ex.StackTrace);
				// The error is logged and then rethrown, unlike Download, which returns false.
				throw;
			}finally{
				//always, even if error, dispose the client object in all cases
				if (client != null)
					client.Dispose();
			}
		}

		/// <summary>
		/// Notified when the client sent the file.
		/// </summary>
		/// <param name="sender">Object that sent the event.</param>
		/// <param name="e">Event arguments.</param>
		void ClientUploadFileCompleted(object sender, UploadFileCompletedEventArgs e)
		{
			// Analyzes if all went well
			UploadIsOk = !e.Cancelled && e.Error == null;

			// Analyzes if there was an error
			if (!UploadIsOk)
			{
				// Error is null when the transfer was cancelled without a fault.
				logger(e.Error.Message);
				// The chain stops here, so the waiting loop in Upload sees UploadIsOk false and
				// returns.
				return;
			}
			// Uploads the next file
			UploadNextFile();
		}

		/// <summary>
		/// Uploads the next file.
		/// </summary>
		private void UploadNextFile()
		{
			// Sets the next file
			nextFile++;

			// Checks if there is the need to send more files
			if (nextFile < filesToUpload.Length && UploadIsOk)
			{
				// Sets the url for the next file
				string urlToSend = url + Path.GetFileName(filesToUpload[nextFile]);

				// Sends the next file
				logger("Uploading" + " " + filesToUpload[nextFile] + " to " + urlToSend);
				// The remote name is only the file name, so files with the same name from
				// different folders would land on the same URL.
				client.UploadFileAsync(new Uri(urlToSend), filesToUpload[nextFile]);
			}
		}

		/// <summary>
		/// Notifies changes on the client, only when ten per cent.
		/// </summary>
		/// <param name="sender">Client object.</param>
		/// <param name="e">Event arguments.</param>
		void ClientUploadProgressChanged(object sender, UploadProgressChangedEventArgs e)
		{
			// Checks if ten per cent achieved
			if (e.ProgressPercentage%10 == 0 && e.ProgressPercentage != previousPercentage)
			{
				// Notifies the event
				logger("File transfer progress: " + e.ProgressPercentage + "%");
				// This field is shared with the download progress handler, so a repeated
				// percentage across files is logged only once if it matches the last one.
				previousPercentage = e.ProgressPercentage;
			}
		}


        public bool Download(string[] filesToGet)
        {
            try
            {
                // Downloads reuse the upload list and index fields, so an upload and a download
                // must not run at the same time on one instance.
                filesToUpload = filesToGet;

                // sets DownloadIsOk to true 
                DownloadIsOk = true;

                // Setups the client
                client = new WebClient();
                client.Credentials = new NetworkCredential(username, password);
                client.DownloadProgressChanged += ClientDownloadProgressChanged;
                client.DownloadFileCompleted += ClientDownloadFileCompleted;

                nextFile = -1;

                DownloadNextFile();

                // waits until done for  60 mins, since this method is sync
                int counter = 3600;
                // As in Upload, the loop ends when nextFile passes the end or a transfer fails.
                while (nextFile < filesToUpload.Length && DownloadIsOk)
                {
                    // sleep
                    Thread.Sleep(1000);

                    // Cancels timeout if there is no response after 60mins
                    counter--;
                    if (counter == 0)
                    {
                        // The message says Upload although this is the download path.
                        logger("Error Occurred: Transfer timed-out on FTP Upload.");
                        return false;
                    }
                }

                // Returns if the files are downloaded or not
                return DownloadIsOk;
            }
            catch (Exception ex)
            {
                logger("Error Occurred: " + ex.Message + "\n\n" + ex.StackTrace);
                return false;
            }
            finally
            {
                //always, even if error, dispose the client object in all cases
                if (client != null)
                    client.Dispose();
            }
        }

        /// <summary>
        /// Downloads the next file.
        /// </summary>
        private void DownloadNextFile()
        {
            // Sets the next file
            nextFile++;

            // Checks if there is the need to get more files
            if (nextFile < filesToUpload.Length && DownloadIsOk)
            {
                // Sets the url for the next file
                string urlToGet = url + Path.GetFileName(filesToUpload[nextFile]);

                // Requests the next file
                logger("Downloading Next File: " + urlToGet);
                // The local path joins the index directory with the name as given, while the URL
                // uses only its file-name part.
                client.DownloadFileAsync(new Uri(urlToGet), Path.Combine(directory,filesToUpload[nextFile]));
            }
        }

        /// <summary>
        /// Notified when the client received the file.
        /// </summary>
        /// <param name="sender">Object that sent the event.</param>
        /// <param name="e">Event arguments.</param>
        void ClientDownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            // Analyzes if all went well
            DownloadIsOk = !e.Cancelled && e.Error == null;

            // Downloads the next file
            DownloadNextFile();
        }

        /// <summary>
        /// Notifies changes on the client, only when ten per cent.
        /// </summary>
        /// <param name="sender">Client object.</param>
        /// <param name="e">Event arguments.</param>
        void ClientDownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            // Checks if ten per cent achieved
            if (e.ProgressPercentage % 10 == 0 && e.ProgressPercentage != previousPercentage)
            {
                // Notifies the event
                logger("File transfer progress: " + e.ProgressPercentage + "%");
                previousPercentage = e.ProgressPercentage;
            }
        }
    }
}
