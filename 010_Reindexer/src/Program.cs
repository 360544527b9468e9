/*
 * Runs one indexing cycle as a state machine whose state is kept in a file between runs. It cleans
 * up a failed or outdated local index, downloads the remote copy and reindexes. It then uploads
 * the new files, deletes the slices that were already on the server, and tests the search page.
 * Each step records its outcome through StateManager, so a later run resumes from the step that
 * failed rather than starting over. Flush at the end e-mails the collected log when that is
 * enabled.
 */
using System;
using System.Configuration;
using System.IO;

namespace Reindexer
{
    class Program
    {
        static void Main(string[] args)
        {            
            // A missing SendEmailLog or WriteFileLog setting converts to false.
            Logger logger = new Logger(Convert.ToBoolean(ConfigurationManager.AppSettings["SendEmailLog"]), Convert.ToBoolean(ConfigurationManager.AppSettings["WriteFileLog"]));      
            Uploader uploader = new Uploader(ConfigurationManager.AppSettings["UploadFtpUrl"], ConfigurationManager.AppSettings["IndexDirectory"], ConfigurationManager.AppSettings["UploadFtpUsername"], ConfigurationManager.AppSettings["UploadFtpPassword"], logger);
            PageTester pageTester = new PageTester(logger);
            StateManager stateManager = new StateManager();
            Synchronizer synchronizer = new Synchronizer(uploader, ConfigurationManager.AppSettings["IndexDirectory"], logger);
            
            // Unknown when no state file exists yet, as on a first run.
            State currentState = stateManager.GetState();     
            logger.Log("Current state is: " + currentState.ToString());            
            // A failed index always wipes the local directory. Unknown or Uploaded wipes it only
            // when some remote file is missing locally. CheckInitialSynch also caches the remote
            // listing that Synch and GetExistingSlices use later; when the first condition
            // short-circuits, Synch fetches that listing itself.
            if (currentState == State.FailedIndex || 
                ((currentState == State.Unknown || currentState ==  State.Uploaded) && !synchronizer.CheckInitialSynch()))
            {
                if (currentState == State.FailedIndex)
                {
                    logger.Log("Have found a previously failed indexing attempt - will delete all index files and start from last uploaded copy...");
                }
                else
                {
                    logger.Log("Have found files on remote server that do not exist locally - will delete all index files and start from last uploaded copy...");
                }
                // Only files at the top level are deleted; subdirectories stay.
                string[] filesInDir = Directory.GetFiles(ConfigurationManager.AppSettings["IndexDirectory"]);
                foreach (string file in filesInDir)
                {
                    File.Delete(file);
                    logger.Log("\t\t" + file + " deleted.");
                }
                // Treated as having no index, so the next block downloads from the remote copy.
                currentState = State.Unknown;
            }
            if (currentState == State.Unknown || currentState == State.Uploaded)
            {
                logger.Log(currentState == State.Uploaded ? "Existing index is ready to be refreshed" : "No existing index, so will check for remote copy");
                // A failed sync skips indexing and leaves the state file unchanged, so the re-read
                // below matches neither upload branch and the run goes on to the search test.
                if (!synchronizer.Synch())
                {
                    logger.Log("Couldn't sync remote files to local, sorry will have to give up - probably a network issue.");
                }
                else
                {
                    Index(logger, stateManager);
                }
                                
                // Re-read because Index records Indexed, FailedIndex or Unknown.
                currentState = stateManager.GetState();
            }
            if (currentState == State.Indexed)
            {
                // The slice names come from the listing cached before this run's upload. They are
                // skipped when uploading and then deleted, so only the new slices stay on the
                // server.
                Upload(logger, uploader, stateManager, synchronizer.GetExistingSlices());
                // DeleteOldRemoteSlices can also record FailedUpload, so the next run retries the
                // upload.
                if (stateManager.GetState() != State.FailedUpload)
                {
                    logger.Log("Uploaded OK, attempting to delete old remote slices.");
                    DeleteOldRemoteSlices(logger, uploader, stateManager, synchronizer.GetExistingSlices());
                }
            }
            // Tests the state read before any upload, so a FailedUpload recorded during this run
            // is retried only on the next run.
            if (currentState == State.FailedUpload)
            {
                logger.Log("Attempting to upload previously failed upload attempt.");
                Upload(logger, uploader, stateManager, synchronizer.GetExistingSlices());                
            }
            else
            {
                // Reached for every starting state except FailedUpload, including after a failed
                // sync or a failed index.
                logger.Log("Upload finished, testing search.");
                if (pageTester.RunTest(ConfigurationManager.AppSettings["SearchTestUrl"])) logger.Log("Search appears to be working OK, search page returns 200 success code.");
                else logger.LogPanic("SEARCH PAGE RETURNS AN ERROR CODE!!! CHECK FILES WERE UPLOADED CORRECTLY\r\nURL:" + ConfigurationManager.AppSettings["SearchTestUrl"] + "\r\nLocal IndexDirectory:" + ConfigurationManager.AppSettings["IndexDirectory"]);
            }
            logger.Log("\r\n\r\nEnd session.");
            logger.Flush();
        }

        /// <summary>
        /// Records Indexed, FailedIndex or Unknown. After a cancelled import the user decides
        /// whether to keep the partial index; answering n records Unknown, so the next run
        /// downloads and reindexes again.
        /// </summary>
        private static void Index(Logger logger, StateManager stateManager)
        {            
            Indexer indexer = new Indexer(ConfigurationManager.AppSettings["IndexDirectory"], logger);
            ImportResult result = indexer.Import(ConfigurationManager.AppSettings["ImportUrl"]);
            logger.Log(result.Message);
            if (!result.Success)
            {
                logger.Log("Indexing failed, so not going to upload index - dir contents will be cleaned next time this program runs!");                
                stateManager.SetState(State.FailedIndex);                
                return;
            }
            else
            {
                stateManager.SetState(State.Indexed);
                if (result.CancelledImport)
                {
                    Console.WriteLine("You stopped the indexer, do you still want to upload the index? [y/n]");
                    // Any key other than n or N, including y, keeps the partial index.
                    if (Char.ToLower(Console.ReadKey().KeyChar) == 'n') 
                    {
                        logger.Log("User chose not to upload index.  Next time program opens indexing will start from scratch.");
                        stateManager.SetState(State.Unknown);
                        return;
                    }
                    else
                    {
                        stateManager.SetState(State.Indexed);
                    }
                }
                else
                {
                    stateManager.SetState(State.Indexed);
                }
            }
        }

        /// <summary>
        /// Records Uploaded or FailedUpload, so the next run either refreshes the index or retries
        /// the upload.
        /// </summary>
        private static void Upload(Logger logger, Uploader uploader, StateManager stateManager, string[] existingSlices)
        {
            bool result = uploader.Upload(existingSlices);
            if (result)
            {
                logger.Log("Finished uploading, successfully.");                
                stateManager.SetState(State.Uploaded);
            }
            else
            {
                logger.Log("Finished uploading, however there appears to have been a problem!");                
                stateManager.SetState(State.FailedUpload);
            }
        }

        /// <summary>
        /// A failed delete marks the run FailedUpload even though the new files were already
        /// uploaded, so the next run uploads again.
        /// </summary>
        private static void DeleteOldRemoteSlices(Logger logger, Uploader uploader, StateManager stateManager, string[] existingSlices)
        {
            bool result = uploader.Delete(existingSlices);
            if (result)
            {
                logger.Log("Finished deleting old slices, successfully.");
            }
            else
            {
                logger.Log("Finished deleting old slices, however there appears to have been a problem!");
                stateManager.SetState(State.FailedUpload);
            }
        }        
    }
}
