/*
 * Runs one import into the search index for a URL from a console process. The constructor loads
 * the index directory's configuration, adds the Logging and BasicAuthentication app settings, and
 * builds a DocumentIndex from it. Import starts two background threads that share fields with it:
 * one logs progress until _importFinished is set, and the other waits for Escape and cancels the
 * index. Import then imports either every source record or the one matching the URL, optimises,
 * and closes the index in its finally block.
 */
using System;
using System.Collections;
using System.Threading;
using Zallavio.SearchEngine;
using Zallavio.SearchEngine.DataAccess.IndexableSourceRecords;
using Zallavio.SearchEngine.Index;
using Zallavio.SearchEngine.Utils;
using Zallavio.SearchEngine.Web.IndexManagerTool2.Content.Publish.Republisher;

namespace ImportRunner
{
    /// <summary>
    /// At its core, this is running index.ImportWebsite
    /// </summary>
    class Importer
    {
        private string _indexDir;
        /// <summary>
        /// Set only in Import's finally block; PeriodicLog polls it to end its loop.
        /// </summary>
        private bool _importFinished;
        /// <summary>
        /// Set by the cancel listener thread and copied into the ImportResult, so a cancelled
        /// import still reports Success as true.
        /// </summary>
        private bool _cancelled;
        private Logger _logger;
        private DocumentIndex _index;
        private Configuration _conf;

        public Importer(string indexDir, Logger logger)
        {
            logger.Log("ImportTask Constructor");
            this._indexDir    = indexDir;
            this._conf        = new Configuration();
            var loader        = new ConfigurationManager(indexDir);
            loader.RetrieveConfiguration(this._conf);
            _conf.IndexDirectory = indexDir;
            if (Convert.ToBoolean(System.Configuration.ConfigurationManager.AppSettings["Logging"]))
            {
                _conf.Logging = true;
            }

            if (System.Configuration.ConfigurationManager.AppSettings["BasicAuthentication"] != null)
            {
                // The value is split on spaces into user name and password, so it must contain at
                // least one space. The credentials are stored under the ImportLocation setting's
                // value as the key.
                var basicAuthParts = System.Configuration.ConfigurationManager.AppSettings["BasicAuthentication"].Split(' ');
                _conf.WebsiteCredentials.Add(System.Configuration.ConfigurationManager.AppSettings["ImportLocation"], new ResourceCredentials(basicAuthParts[0], basicAuthParts[1]));
            }

            // Built only after _conf is complete, since the index takes its settings from it.
            this._index       = new DocumentIndex(this._conf);
            this._logger      = logger;
        }

        /// <summary>
        /// Imports the existing record for the url, or adds the url as a website when there is none.
        /// In Database mode every existing record is imported.
        /// </summary>        
        /// <param name="url"></param>
        /// <returns></returns>
        public ImportResult Import(string url)
        {
            _importFinished = false;
            _cancelled = false;
            try
            {
                this._logger.Log("Importing " + url);
                Console.WriteLine("{Press escape to cancel}");
                // Both threads are background threads, so neither keeps the process alive; the
                // cancel thread can stay blocked on ReadKey after the import has ended.
                var progressThread = new Thread(new ThreadStart(PeriodicLog)) { IsBackground = true };
                progressThread.Start();
                var cancelThread = new Thread(new ThreadStart(ListenForCancel)) { IsBackground = true };
                cancelThread.Start();
                var records = this._index.GetIndexableSourceRecords();                    
                IndexableSourceRecord isr = null;
                int itemsCount = 0;
                // In Database mode the url argument is ignored: every record is imported and the
                // item counts are summed.
                if (System.Configuration.ConfigurationManager.AppSettings["ImportLocation"] == "Database")
                {
                    _logger.Log("strategy=Database");
                    foreach (IndexableSourceRecord record in records)
                    {
                        _logger.Log("Record: " + record.ToString());
                        itemsCount += this._index.Import(record).Count;
                    }
                }
                else
                {
                    foreach (IndexableSourceRecord record in records)
                    {
                        // This is an exact, case-sensitive string match, and the first matching
                        // record wins.
                        if (record.Location == url)
                        {
                            isr = record;
                            break;
                        }
                    }
                    if (isr == null)
                    {
                        _logger.Log("strategy=websiteurl strategyurl=" + url + " (not found in existing records, adding specifically)");
                        itemsCount += this._index.ImportWebsite(url).Count;
                    }
                    else
                    {
                        _logger.Log("strategy=Database strategyurl=" + url + " (found in existing records)");
                        //Database ImportStrategy
                        itemsCount += this._index.Import(isr).Count;
                    }
                }

                _logger.Log("Optimizing");
                this._index.Optimize();
                // Success is reported even when Escape was pressed; the cancelled flag is the only
                // sign of it.
                return new ImportResult(true, "Successfully imported "+itemsCount.ToString()+" items", _cancelled);
                
            }
            catch(Exception e)
            {
                _logger.Log("Exception: " + e.Message + " Stack: " + e.StackTrace);
                // The two-argument constructor leaves CancelledImport false on failure.
                return new ImportResult(false, "Failed");
            }
            finally
            {
                // Runs after the return value is built. It ends PeriodicLog after that thread's
                // current sleep and closes the index whether the import succeeded or failed.
                this._importFinished = true;
                this._index.Close();
                _logger.Log("<End Importing>");
            }
        }

        private void PeriodicLog()
        {
            // For example, the first nine decrements give 9 down to 1, so the first nine waits are
            // 10 seconds. From the tenth loop on, count is 0 or below and every wait is 60
            // seconds.
            int count = 10;
            while (!_importFinished)
            {
                _logger.Log(this.GetProgress());
                if((--count)>0)
                    Thread.Sleep(10000);
                else
                    Thread.Sleep(60000);
            }
        }

        private void ListenForCancel()
        {
            
            // Reads a single key. Any key other than Escape ends this thread without cancelling,
            // and later keys are not watched.
            ConsoleKeyInfo info = Console.ReadKey();
            if(info.Key == ConsoleKey.Escape)
            {
                _logger.Log("Cancel message given");
                _cancelled = true;
                this._index.Cancel();
            }
        }

        public string GetProgress()
        {
            if (this._index == null)
                return "";
            else
                return this._index.ItemsImported.ToString() + " items imported";
        }
    }
}
