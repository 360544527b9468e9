/*
 * Republishes an index. It reads the publish settings of an index directory, reimports and
 * optimises the index, uploads its numbered files to a directory or FTP target, and runs the
 * delete step only after a test page loads. Every stage reports through one Logger, which is
 * flushed in the finally block so the report is emailed or logged even when a stage fails. A
 * failed stage skips the later ones instead of throwing.
 */
using System;
using System.IO;
using Zallavio.SearchEngine.DataAccess.IndexableSourceRecords;
using Zallavio.SearchEngine.Web.IndexManagerTool2.Content.Publish.Republisher;
using Zallavio.SearchEngine.WindowsService;

namespace Zallavio.SearchEngine.Web.IndexManagerTool2.Content.Publish.Republisher
{
    /// <summary>
    /// Runs the republish job for a given index directory
    /// </summary>
    public class RepublishTask
    {

        /// <summary>
        /// Runs the republish job for a given index directory
        /// </summary>        
        public void Run(string indexDir)
        {

            Design.IMT2.IndexModel indexModel = new Design.IMT2.IndexModel(indexDir);
            Logger logger = null;

            try
            {
                Configuration conf = indexModel.Configuration;

                // Field layout by type: Directory is [type, destination, email flag, test url];
                // FTP is [type, host, port, path, user, password, email flag, test url].
                String[] jobElements = indexModel.ReadPublishCfgInfo();
                //0 = destination type; the rest depends on the type
                bool sendEmails =false;
                string ftpPath = null, ftpUser = null, ftpPassword = null, destination = null, testPageUrl = null;
                // Any type other than Directory or FTP ends the job at the else branch below.
                if (jobElements[0] == "Directory")
                {
                    destination = jobElements[1];
                    sendEmails = jobElements[2] == "1";
                    testPageUrl = jobElements[3];
                }
                else if (jobElements[0] == "FTP")
                {
                    ftpPath = jobElements[1];
                    // Host, port and folder, as IndexModel.Publish joins them.
                    ftpPath = ftpPath + ":" + jobElements[2] + "/" + jobElements[3];
                    ftpUser = jobElements[4];
                    ftpPassword = jobElements[5];
                    sendEmails = jobElements[6] == "1";
                    testPageUrl = jobElements[7];
                }
                else
                {
                    // This logger emails when an SMTP server is configured. It isn't assigned to
                    // logger, so the finally block doesn't flush it, and the message stays in the
                    // log file and its own buffer.
                    Logger l = new Logger(conf.SmtpMailServer != null && conf.SmtpMailServer.Length > 0, true, conf);
                    l.LogPanic("No job source given!");
                    return;
                }

                // Created only once the destination type is known, because sendEmails comes from
                // the job settings.
                logger = new Logger(sendEmails, true, conf);

                IndexTransportCore.IRemoteSource deploymentTarget = null;
                if (jobElements[0] == "FTP")
                {
                    deploymentTarget =
                        new Design.IMT2.Content.Publish.FTPUploader(
                            ftpPath,
                            conf.IndexDirectory,
                            ftpUser,
                            ftpPassword,
                            logger.Log);
                }
                else
                {
                    deploymentTarget = new RemoteIndexTransfer.DirectoryIndexTransport(conf.IndexDirectory, destination, logger.Log);
                }

                // Here the syncer only supplies the file list; Upload and Delete are called on the
                // target directly.
                RemoteSync.RemoteIndexSyncer job = new RemoteSync.RemoteIndexSyncer(deploymentTarget, conf.IndexDirectory, logger);
                PageTester tester = new PageTester(logger);
                bool success;
                try
                {
                    // Any exception from these two steps marks the run as failed and skips upload,
                    // test and delete.
                    indexModel.ReimportIndexableSources();
                    indexModel.OptimizeIndex();
                    success = true;
                }
                catch (Exception e)
                {
                    logger.LogPanic("Exception when committing/optimizing index: " + e.Message + " Stack: " + e.StackTrace);
                    success = false;
                    indexModel.Close();
                }
                if (success)
                {
                    logger.Log("Committed index writer");

                    try
                    {
                        // The first GetIndexDirectories call runs Verify, which fetches the
                        // target's listing; only names that parse as numbers are passed to Upload.
                        success = deploymentTarget.Upload(job.GetIndexDirectories());
                        
                    }
                    catch (Exception e)
                    {
                        logger.LogPanic("Failed to upload: " + e.Message + " Stack: " + e.StackTrace);
                        success = false;
                    }
                    if (success)
                    {
                        logger.Log("Uploaded fragments OK");

                        // With no test URL the run stops after the upload, with no test and no
                        // delete.
                        if (testPageUrl != null && testPageUrl.Length > 0)
                        {
                            logger.Log("Testing page");
                            if (tester.RunTest(testPageUrl))
                            {
                                logger.Log("Test page OK");
                                logger.Log("Deleting in remote directory...");
                                // This second GetIndexDirectories call reuses the list cached by
                                // the first, so the same names are passed to Delete.
                                Delete(logger, deploymentTarget, job.GetIndexDirectories());
                            }
                            else
                            {
                                // When the test fails, the delete step is skipped.
                                logger.LogPanic("Test page " + testPageUrl + " failed. Republisher is going to try again, and also rerun optimizer for " + conf.IndexDirectory);
                            }
                        }
                    }
                    else
                    {
                        logger.LogPanic("Republish Failed. Files didn't upload");
                    }
                }
                logger.Log("Republish End");
            }
            catch (Exception e)
            {
                // logger is still null when the failure came before it was created, for example
                // while reading the publish settings, so the entry is written straight to the
                // index directory's log.
                if (logger != null)
                {
                    logger.LogPanic("Exception when doing republish job: " + e.Message + " " + e.StackTrace);
                }
                else
                {
                    DataAccess.Log.WriteLogEntry("Republish Process Exception", "Exception when doing republish job: " + e.Message + " " + e.StackTrace, indexDir, 10000000);
                }
            }
            finally
            {
                try
                {
                    if(logger!=null)
                        logger.Flush();
                }catch(Exception e)
                {
                    // If flushing fails, the buffered report is appended to this entry so its text
                    // still gets written.
                    DataAccess.Log.WriteLogEntry("Republish Process Exception", "Exception when flushing log email for republisher: " + e.Message + " " + e.StackTrace + " " + logger.logBuffer.ToString(), indexDir, 10000000);
                }
                indexModel.Close();
            }
        }

        /// <summary>
        /// The result of the target's Delete is only logged and doesn't change the run's outcome.
        /// </summary>
        private static void Delete(Logger logger, IndexTransportCore.IRemoteSource upload, String[] justCopiedFiles)
        {
            if (upload.Delete(justCopiedFiles))
            {
                logger.Log("Deleted OK");
            }
            else
            {
                logger.Log("Delete Failed");
            }
        }
    }
}
