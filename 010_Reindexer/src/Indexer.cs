/*
 * Runs one search-index import over a given index directory while two background threads log
 * progress and watch for the Escape key. The constructor loads the configuration stored with the
 * index, applies app settings for logging and site credentials, and then opens the document index.
 * Import either reindexes every known source or imports only the one matching the URL, then
 * optimizes, and closes the index in its finally block. The finishedImport and cancelledImport
 * fields are shared between Import and the helper threads, which read and set them without locks.
 */
using System;
using System.Configuration;

namespace Reindexer
{
    /// <summary>
    /// Wraps a Zallavio DocumentIndex over the index directory and runs one import with progress
    /// logging and Escape-to-cancel.
    /// </summary>
    class Indexer
    {        
        private string indexDirectory;
        /// <summary>
        /// Set in Import's finally block; it ends the UpdateProgress loop.
        /// </summary>
        private bool finishedImport = false;
        /// <summary>
        /// Set by MonitorCancel when Escape is pressed, then copied into the ImportResult that
        /// Import returns.
        /// </summary>
        private bool cancelledImport = false;
        Zallavio.SearchEngine.Index.DocumentIndex documentIndex;
        Zallavio.SearchEngine.Configuration configuration;
        private Logger logger;

        public Indexer(string indexDirectory, Logger logger)
        {
            this.logger = logger;
            logger.Log("Indexer created");
            this.indexDirectory = indexDirectory;
            configuration = new Zallavio.SearchEngine.Configuration();
            // Stored settings are read from the index directory first. IndexDirectory is then
            // overwritten, so the path passed in wins over any stored one.
            Zallavio.SearchEngine.ConfigurationManager cm = new Zallavio.SearchEngine.ConfigurationManager(indexDirectory);
            cm.RetrieveConfiguration(configuration);
            configuration.IndexDirectory = indexDirectory;
            // ForceLogging can only turn library logging on. A false or missing value converts to
            // false and leaves the stored setting alone.
            if (Convert.ToBoolean(ConfigurationManager.AppSettings["ForceLogging"])) configuration.Logging = true;

            if (ConfigurationManager.AppSettings["WindowsAuthenticationCredentials"] != null)
            {
                // The setting holds a user name and a password separated by one space. For
                // example, "user secret" gives details[0] = "user" and details[1] = "secret". The
                // pair is registered under the domain named by
                // WindowsAuthenticationCredentialsDomain.
                string[] details = ConfigurationManager.AppSettings["WindowsAuthenticationCredentials"].Split(' ');
                configuration.WebsiteCredentials.Add(ConfigurationManager.AppSettings["WindowsAuthenticationCredentialsDomain"], new Zallavio.SearchEngine.Utils.ResourceCredentials(details[0], details[1]));
            }
            
            documentIndex = new Zallavio.SearchEngine.Index.DocumentIndex(configuration);     
        }
        
        public ImportResult Import(string url)
        {
            // Both flags are reset so the helper threads started below see a fresh run.
            finishedImport = false;
            cancelledImport = false;
            System.Threading.Thread monitor = null;
            try
            {
                logger.Log("Indexer starting on " + url);
                Console.WriteLine("Press ESCAPE key to stop.");
                // Both helpers are background threads, so they cannot keep the process alive. The
                // progress thread stops once the finally block sets finishedImport.
                System.Threading.Thread t = new System.Threading.Thread(UpdateProgress) { IsBackground = true };
                t.Start();
                monitor = new System.Threading.Thread(MonitorCancel) { IsBackground = true };
                monitor.Start();
                System.Collections.ArrayList indexableSources = documentIndex.GetIndexableSourceRecords();
                Zallavio.SearchEngine.DataAccess.IndexableSourceRecords.IndexableSourceRecord indexableSource = null;
                int imported = 0;

                string importType = ConfigurationManager.AppSettings["ImportType"];
                // An ImportType of "Reindex" imports every stored source and ignores url. Any
                // other value, or no value, imports only url.
                if (importType == "Reindex")
                {
                    logger.Log("ImportType==Reindex, so reindexing all sources.");                    
                    foreach (Zallavio.SearchEngine.DataAccess.IndexableSourceRecords.IndexableSourceRecord source in indexableSources)
                    {
                        logger.Log("Importing source: " + source.ToString());
                        imported += documentIndex.Import(source).Count;
                    }
                }
                else
                {
                    // Exact string match on Location. The first source whose location equals url
                    // is reimported; if none matches, url is imported as a new website.
                    foreach (Zallavio.SearchEngine.DataAccess.IndexableSourceRecords.IndexableSourceRecord source in indexableSources)
                    {
                        if (source.Location == url)
                        {
                            indexableSource = source;
                            break;
                        }                                       
                    }
                    if (indexableSource == null)
                    {
                        logger.Log("Couldn't find an existing indexable source for url: " + url + " so importing as basic website");
                        imported += documentIndex.ImportWebsite(url).Count;
                    }
                    else
                    {
                        logger.Log("Found an existing indexable source for url: " + url + " so reimporting");
                        imported += documentIndex.Import(indexableSource).Count;
                    }
                }
                logger.Log("Finished import, now optimizing.");
                documentIndex.Optimize();
                // Success is reported even after Escape; the cancellation flag lets the caller
                // decide whether to keep the partial index.
                return new ImportResult(true, "Successfully imported " + imported + " urls.", cancelledImport);
            }
            catch (Exception e)
            {
                // Any exception, including one thrown by Optimize, is logged with its stack trace
                // and returned as a failure with the cancellation flag false.
                logger.Log("Exception: " + e.Message + "\r\n" + e.StackTrace);
                return new ImportResult(false, "Import failed.");
            }
            finally
            {
                // Set before Close, on success and failure alike, so the progress thread stops
                // either way.
                finishedImport = true;
                documentIndex.Close();                
                logger.Log("Indexer closed");
            }            
        }

        /// <summary>
        /// Returns an empty string until the document index exists. After that it reads the
        /// library's running count of imported items.
        /// </summary>
        public string GetImportStatus()
        {
            if (documentIndex == null)
            {
                return "";
            }
            return documentIndex.ItemsImported + " items imported.";            
        }

        private void UpdateProgress()
        {
            // The status is logged before each sleep. The sleep is 10 s while --ctr stays positive
            // (9 down to 1, so nine short waits) and 60 s from then on.
            int ctr = 10;
            while (!finishedImport)
            {                
                logger.Log(GetImportStatus());
                if (--ctr > 0) System.Threading.Thread.Sleep(10000);
                else System.Threading.Thread.Sleep(60000);
            }
        }

        private void MonitorCancel()
        {
            // Blocks until one key is pressed. Any key other than Escape ends this thread without
            // cancelling, and later key presses are not watched.
            if (Console.ReadKey().Key == ConsoleKey.Escape)
            {
                logger.Log("User stopped indexing.");
                cancelledImport = true;
                // The flag is set before Cancel is called, so the result Import builds afterwards
                // reports the cancellation.
                documentIndex.Cancel();
            }
        }
    }
}
