/*
 * A Windows Forms window that drives a document index through three background jobs and one direct
 * search: crawling a web address into the index, optimizing the index, and removing every indexed
 * document. Each job builds its own DocumentIndex on the index directory from the shared
 * Configuration, runs on a worker thread, and reports back through Invoke with the TextUpdater and
 * ControlEnabler delegates. Crawl and optimize keep their index in the indexer field, so that a
 * polling thread and a stop button can reach the same instance, and a bool flag tells the poller
 * when to quit. The Configuration is created in on_load, so every handler that uses it depends on
 * the form having loaded first. Button enabled states double as the busy marker that OnClosing
 * reads.
 */
namespace Programmatic_VB.NET.Programmatic_VB
{
    public class Form1 : System.Windows.Forms.Form
    {

        private System.Windows.Forms.Button _stopOptimizeBT;

        /// <summary>
        /// Created in on_load and shared by every job; each handler copies indexDir into
        /// IndexDirectory before it builds an index or a search agent from it.
        /// </summary>
        private Zallavio.SearchEngine.Configuration _configuration;

        private System.Windows.Forms.Button _searchBT;

        private System.Windows.Forms.TextBox _queryTB;

        private System.Windows.Forms.Label _label2;

        private System.Windows.Forms.TextBox _resultsTB;

        private System.Windows.Forms.TextBox _licenseTB;

        private System.Windows.Forms.Label _OptimizeProgress;

        private System.Windows.Forms.Button _launchDBBT;

        private System.Windows.Forms.CheckBox _checkBox1;

        private System.Windows.Forms.Label _label1;

        private System.Windows.Forms.Label _label3;

        /// <summary>
        /// Index opened by the most recent crawl or optimize; the worker, its poller and the stop
        /// button all use this one instance, and starting a new job replaces it.
        /// </summary>
        private Zallavio.SearchEngine.Index.DocumentIndex indexer;

        /// <summary>
        /// Relative path set in the constructor, so the folder it names depends on the process's
        /// working directory.
        /// </summary>
        private string indexDir;

        private System.Windows.Forms.Button _indexBT;

        private System.Windows.Forms.TextBox _knownDocsTB;

        private System.Windows.Forms.TextBox _crawlURLTB;

        private System.Windows.Forms.Label _Label5;

        private System.Windows.Forms.Button _crawlBT;

        private System.Windows.Forms.GroupBox _groupBox3;

        private System.Windows.Forms.GroupBox _groupBox1;

        private System.Windows.Forms.Label _crawlProgress;

        /// <summary>
        /// Cleared by crawlBT_Click and set by RunCrawl once the import has ended and the index is
        /// closed; only RunCrawlUpdater reads it, as its loop condition.
        /// </summary>
        private bool crawlerFinished;

        private System.Windows.Forms.Button _deleteIndexBT;

        private System.Windows.Forms.GroupBox _groupBox2;

        private System.Windows.Forms.Button _stopCrawlBT;

        /// <summary>
        /// Counterpart of crawlerFinished for the optimize job, cleared in indexBT_Click, set by
        /// RunOptimize and read by RunOptimizeUpdater.
        /// </summary>
        private bool OptimizerFinished;

        private System.Windows.Forms.Label _label4;

        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Stays null until on_load runs, so any handler reached before the form loads would have
        /// no configuration to use.
        /// </summary>
        internal Zallavio.SearchEngine.Configuration Configuration
        {
            get
            {
                return _configuration;
            }
        }

        /// <summary>
        /// The setter takes the Click handler off the old button before it stores the new one and
        /// attaches the handler there, so swapping the control never leaves a handler on both. The
        /// Synchronized attribute locks the form instance while this happens. The other control
        /// properties below follow the same pattern, and those with empty blocks wire no events.
        /// </summary>
        private System.Windows.Forms.Button launchDBBT
        {
            get
            {
                return _launchDBBT;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                if (_launchDBBT != null)
                {
                    _launchDBBT.Click -= launchDBBT_Click;
                }

                _launchDBBT = value;
                if (_launchDBBT != null)
                {
                    _launchDBBT.Click += launchDBBT_Click;
                }
            }
        }

        /// <summary>
        /// Opens a fresh index on indexDir and stores it in the field before either thread starts,
        /// because RunCrawl and RunCrawlUpdater read the field rather than receive the index as an
        /// argument.
        /// </summary>
        private void crawlBT_Click(object sender, System.EventArgs e)
        {
            Configuration.IndexDirectory = indexDir;
            indexer = new Zallavio.SearchEngine.Index.DocumentIndex(Configuration);
            System.Threading.Thread updaterThread;
            // The crawl runs on its own thread so the form stays responsive, and a second thread
            // polls its progress. Optimize stays disabled until the crawl ends, so the indexer
            // field holds this crawl's instance until then.
            crawlerFinished = false;
            System.Threading.Thread t = new System.Threading.Thread(RunCrawl);
            t.Start();
            updaterThread = new System.Threading.Thread(RunCrawlUpdater);
            updaterThread.Start();
            // Stop is enabled and both start buttons are disabled here; RunCrawl reverses all
            // three when it ends, and OnClosing reads a disabled start button as work in progress.
            stopCrawlBT.Enabled = true;
            crawlBT.Enabled = false;
            indexBT.Enabled = false;
        }

        /// <summary>
        /// Runs on a worker thread. The finished flag is reset before it starts, so the updater
        /// keeps polling until the import ends, whether it completes, is cancelled or fails.
        /// </summary>
        public void RunCrawl()
        {
            try
            {
                // The URL is read through Invoke because this runs off the UI thread and the text
                // box has to be read on the thread that owns it; the cast unwraps the object that
                // Invoke returns.
                indexer.Import(new Zallavio.SearchEngine.DataAccess.IndexableSourceRecords.WebsiteBasedIndexableSourceRecord((string)Invoke(new System.Func<string>(() => crawlURLTB.Text))));
            }
            catch (System.Exception ex)
            {
                System.Windows.Forms.MessageBox.Show("An error occurred: " + ex.Message);
            }
            finally
            {
                // Close sits in finally, so the index is released even when Import throws; the
                // catch shows its message first.
                indexer.Close();
            }
            // Set only after Close, so the poller keeps reading ItemsImported for as long as the
            // import is running; it stops within about 100 ms.
            crawlerFinished = true;
            Invoke(new ControlEnabler(ControlEnable), new object[] { stopCrawlBT, false });
            Invoke(new ControlEnabler(ControlEnable), new object[] { crawlBT, true });
            Invoke(new ControlEnabler(ControlEnable), new object[] { indexBT, true });
            System.Windows.Forms.MessageBox.Show("Crawl ended");
            // Runs on this worker thread. UpdateKnownDocs opens its own index and marshals only
            // its final text to the UI, so the list shows what the crawl stored.
            UpdateKnownDocs();
        }

        /// <summary>
        /// Polls ten times a second: it sleeps, then pushes ItemsImported into the crawl label, so
        /// a count of 42 shows as "42 links imported". If the flag turns true during the sleep, one
        /// more update still runs before the loop ends.
        /// </summary>
        public void RunCrawlUpdater()
        {
            while (!crawlerFinished)
            {
                System.Threading.Thread.Sleep(100);
                Invoke(new TextUpdater(TextUpdate), new object[] { crawlProgress, indexer.ItemsImported + " links imported" });
            }
        }

        /// <summary>
        /// Cancel goes to the same index instance that RunCrawl is importing into; this button is
        /// enabled only between crawlBT_Click and the end of RunCrawl.
        /// </summary>
        private void stopCrawlBT_Click(object sender, System.EventArgs e)
        {
            indexer.Cancel();
        }

        /// <summary>
        /// Target of the TextUpdater delegate. The ref parameter is never reassigned; it is there
        /// only to match the delegate signature that Invoke calls through.
        /// </summary>
        private void TextUpdate(ref System.Windows.Forms.Control l, string text)
        {
            l.Text = text;
        }

        /// <summary>
        /// Target of the ControlEnabler delegate, run on the UI thread through Invoke in the same
        /// way as TextUpdate.
        /// </summary>
        private void ControlEnable(ref System.Windows.Forms.Control l, bool enabled)
        {
            l.Enabled = enabled;
        }

        /// <summary>
        /// Disables and relabels the button before the worker starts; RunDelete restores both, and
        /// OnClosing keeps the window open while the button is disabled.
        /// </summary>
        private void deleteIndexBT_Click(object sender, System.EventArgs e)
        {
            deleteIndexBT.Enabled = false;
            deleteIndexBT.Text = "Deleting...";
            System.Threading.Thread t = new System.Threading.Thread(RunDelete);
            t.Start();
        }

        /// <summary>
        /// Opens a separate index instead of using the indexer field, lists every indexed document
        /// and removes each one by its absolute URI.
        /// </summary>
        public void RunDelete()
        {
            Configuration.IndexDirectory = indexDir;
            Zallavio.SearchEngine.Index.DocumentIndex index = null;
            string message = "Index deleted";
            try
            {
                index = new Zallavio.SearchEngine.Index.DocumentIndex(Configuration);
                System.Collections.ArrayList docs = index.GetIndexedDocuments();
                foreach (Zallavio.SearchEngine.Documents.Document d in docs)
                {
                    index.RemoveDocument(d.Uri.AbsoluteUri);
                }
            }
            catch (System.Exception ex)
            {
                // On failure the message shows the error instead of "Index deleted", and the
                // button is still restored below.
                message = "An error occurred: " + ex.Message;
            }
            finally
            {
                // index stays null if the constructor threw, so Close is called only on an index
                // that actually opened.
                if (index != null)
                {
                    index.Close();
                }
            }
            // Button state goes back on the UI thread before the message box, which blocks this
            // worker until it is dismissed.
            Invoke(new ControlEnabler(ControlEnable), new object[] { deleteIndexBT, true });
            Invoke(new TextUpdater(TextUpdate), new object[] { deleteIndexBT, "Delete" });
            System.Windows.Forms.MessageBox.Show(message);
            // Refreshes the document list so that it shows what is left in the index after the
            // removals.
            UpdateKnownDocs();
        }

        /// <summary>
        /// Follows the same pattern as crawlBT_Click: a new index on indexDir goes into the field
        /// for RunOptimize, its poller and the stop button.
        /// </summary>
        private void indexBT_Click(object sender, System.EventArgs e)
        {
            Configuration.IndexDirectory = indexDir;
            indexer = new Zallavio.SearchEngine.Index.DocumentIndex(Configuration);
            System.Threading.Thread updaterThread;
            // Cleared before either thread starts, so the poller does not exit at once on a true
            // value left over from an earlier run.
            OptimizerFinished = false;
            System.Threading.Thread t = new System.Threading.Thread(RunOptimize);
            t.Start();
            updaterThread = new System.Threading.Thread(RunOptimizeUpdater);
            updaterThread.Start();
            stopOptimizeBT.Enabled = true;
            indexBT.Enabled = false;
            crawlBT.Enabled = false;
        }

        /// <summary>
        /// Unlike RunCrawl, Close sits inside the try right after Optimize, so it runs only when
        /// Optimize returns without throwing.
        /// </summary>
        public void RunOptimize()
        {
            try
            {
                indexer.Optimize();
                indexer.Close();
            }
            catch (System.Exception ex)
            {
                System.Windows.Forms.MessageBox.Show("An error occurred: " + ex.Message);
            }
            // Set after either success or a caught error, so the poller leaves its loop in both
            // cases and writes "Finished".
            OptimizerFinished = true;
            Invoke(new ControlEnabler(ControlEnable), new object[] { stopOptimizeBT, false });
            Invoke(new ControlEnabler(ControlEnable), new object[] { indexBT, true });
            Invoke(new ControlEnabler(ControlEnable), new object[] { crawlBT, true });
            System.Windows.Forms.MessageBox.Show("Optimize ended");
        }

        /// <summary>
        /// Below 100 the label shows a percentage, so 37 appears as "37% built". At 100 or above it
        /// shows OccurrenceCount followed by "indexed - saving...", because the poller is still
        /// running until Optimize returns. After the loop the label reads "Finished".
        /// </summary>
        public void RunOptimizeUpdater()
        {
            while (!OptimizerFinished)
            {
                System.Threading.Thread.Sleep(100);
                if (indexer.OptimizeProgress < 100)
                {
                    Invoke(new TextUpdater(TextUpdate), new object[] { OptimizeProgress, indexer.OptimizeProgress + "% built" });
                }
                else
                {
                    Invoke(new TextUpdater(TextUpdate), new object[] { OptimizeProgress, indexer.OccurrenceCount + " indexed - saving..." });
                }
            }
            Invoke(new TextUpdater(TextUpdate), new object[] { OptimizeProgress, "Finished" });
        }

        /// <summary>
        /// Cancels through the same index instance that RunOptimize is working on.
        /// </summary>
        private void stopOptimizeBT_Click(object sender, System.EventArgs e)
        {
            indexer.Cancel();
        }

        /// <summary>
        /// Runs on the UI thread. It builds a search agent from the license text and the
        /// configuration, calls Search with the query and the fixed arguments 1 and 50, and lists
        /// each result's URI followed by a blank line.
        /// </summary>
        private void searchBT_Click(object sender, System.EventArgs e)
        {
            Configuration.IndexDirectory = indexDir;
            try
            {
                Zallavio.SearchEngine.Search.SearchResult results;
                string text;
                Zallavio.SearchEngine.Search.SearchAgent agent;
                text = "";
                agent = new Zallavio.SearchEngine.Search.SearchAgent(licenseTB.Text, Configuration);
                results = agent.Search(queryTB.Text, 1, 50);
                foreach (Zallavio.SearchEngine.Search.ResultItem r in results)
                {
                    text += r.UriString + "\r\n\r\n";
                }
                // With no results the loop added nothing, so the empty text is replaced by a
                // message.
                if (results.Count == 0)
                {
                    text = "No results found";
                }
                resultsTB.Text = text;
                // Words the search left out are shown comma-separated; otherwise the label is
                // cleared, so a list from an earlier search does not linger.
                if (results.IgnoredWords.Count > 0)
                {
                    Label5.Text = "Ignored words: " + results.IgnoredWords.ToCommaDelimitedString();
                }
                else
                {
                    Label5.Text = "";
                }
            }
            catch (System.Exception eX)
            {
                // An error from building the agent or from the search leaves the results box
                // holding its earlier text.
                System.Windows.Forms.MessageBox.Show("An error occurred: " + eX.Message);
            }
        }

        private void checkBox1_CheckedChanged(object sender, System.EventArgs e)
        {
            // Writes straight into the shared configuration object, which later jobs pass to the
            // indexes and agents they create.
            Configuration.Logging = checkBox1.Checked;
        }

        /// <summary>
        /// Called on the UI thread from on_load and on worker threads from RunCrawl and RunDelete.
        /// It builds the list on the calling thread and sends only the final text through Invoke.
        /// </summary>
        public void UpdateKnownDocs()
        {
            Configuration.IndexDirectory = indexDir;
            try
            {
                // This local variable hides the field, so refreshing the list never replaces the
                // instance that a crawl or optimize is using.
                Zallavio.SearchEngine.Index.DocumentIndex indexer = new Zallavio.SearchEngine.Index.DocumentIndex(Configuration);
                string text;
                text = "";
                System.Collections.ArrayList docs = indexer.GetIndexedDocuments();
                foreach (Zallavio.SearchEngine.Documents.Document d in docs)
                {
                    text += d.Uri.ToString() + "\r\n\r\n";
                }
                indexer.Close();
                // An empty index would otherwise leave the box blank, so a message takes its
                // place.
                if (docs.Count == 0)
                {
                    text = "No documents in index";
                }
                Invoke(new TextUpdater(TextUpdate), new object[] { knownDocsTB, text });
            }
            catch (System.Exception eX)
            {
                // The message box appears on whichever thread called this method.
                System.Windows.Forms.MessageBox.Show("An error occurred: " + eX.Message);
            }
        }

        /// <summary>
        /// Signatures used to marshal work onto the UI thread through Invoke, whose object array
        /// supplies the control and the value.
        /// </summary>
        public delegate void ControlEnabler(ref System.Windows.Forms.Control l, bool enabled);
        public delegate void TextUpdater(ref System.Windows.Forms.Control l, string text);

        public Form1()
        {
            // on_load is attached before InitializeComponent; the configuration is not built until
            // the form loads.
            Load += on_load;

            indexDir = "..\\IndexDirectory";

            InitializeComponent();
        }

        //Form overrides dispose to clean up the component list.
        protected override void Dispose(bool disposing)
        {
            // components is disposed only on explicit disposal, never from a finalizer call.
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The window stays open while a crawl, optimize or delete runs, since its threads still
        /// write to it; they release the index when they end. Otherwise the import dialogs close
        /// first, and one that is importing keeps this window open too.
        /// </summary>
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            if (!crawlBT.Enabled || !indexBT.Enabled || !deleteIndexBT.Enabled)
            {
                e.Cancel = true;
            }
            else
            {
                // OpenForms is copied first because closing a form removes it from that collection
                // while the loop is still running over it.
                foreach (System.Windows.Forms.Form form in new System.Collections.ArrayList(System.Windows.Forms.Application.OpenForms))
                {
                    if (form is global::Programmatic_VB.NET.DB_Import_Form)
                    {
                        form.Close();
                        // A modeless form that refuses to close stays undisposed, which is how a
                        // refused close is detected; the OR keeps a cancel set by an earlier
                        // dialog.
                        e.Cancel = e.Cancel || !form.IsDisposed;
                    }
                }
            }
            // The base call raises the Closing event with e as set above, so subscribers see the
            // cancel decision.
            base.OnClosing(e);
        }

        internal virtual System.Windows.Forms.CheckBox checkBox1
        {
            get
            {
                return _checkBox1;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                if (_checkBox1 != null)
                {
                    _checkBox1.CheckedChanged -= checkBox1_CheckedChanged;
                }

                _checkBox1 = value;
                if (_checkBox1 != null)
                {
                    _checkBox1.CheckedChanged += checkBox1_CheckedChanged;
                }
            }
        }

        internal virtual System.Windows.Forms.Button deleteIndexBT
        {
            get
            {
                return _deleteIndexBT;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                if (_deleteIndexBT != null)
                {
                    _deleteIndexBT.Click -= deleteIndexBT_Click;
                }

                _deleteIndexBT = value;
                if (_deleteIndexBT != null)
                {
                    _deleteIndexBT.Click += deleteIndexBT_Click;
                }
            }
        }

        internal virtual System.Windows.Forms.GroupBox groupBox3
        {
            get
            {
                return _groupBox3;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                if (_groupBox3 != null)
                {
                }

                _groupBox3 = value;
                if (_groupBox3 != null)
                {
                }
            }
        }

        internal virtual System.Windows.Forms.Label label3
        {
            get
            {
                return _label3;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                if (_label3 != null)
                {
                }

                _label3 = value;
                if (_label3 != null)
                {
                }
            }
        }

        internal virtual System.Windows.Forms.TextBox licenseTB
        {
            get
            {
                return _licenseTB;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                if (_licenseTB != null)
                {
                }

                _licenseTB = value;
                if (_licenseTB != null)
                {
                }
            }
        }

        internal virtual System.Windows.Forms.TextBox resultsTB
        {
            get
            {
                return _resultsTB;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                if (_resultsTB != null)
                {
                }

                _resultsTB = value;
                if (_resultsTB != null)
                {
                }
            }
        }

        internal virtual System.Windows.Forms.Label label2
        {
            get
            {
                return _label2;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                if (_label2 != null)
                {
                }

                _label2 = value;
                if (_label2 != null)
                {
                }
            }
        }

        internal virtual System.Windows.Forms.TextBox queryTB
        {
            get
            {
                return _queryTB;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                if (_queryTB != null)
                {
                }

                _queryTB = value;
                if (_queryTB != null)
                {
                }
            }
        }

        internal virtual System.Windows.Forms.Button searchBT
        {
            get
            {
                return _searchBT;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                if (_searchBT != null)
                {
                    _searchBT.Click -= searchBT_Click;
                }

                _searchBT = value;
                if (_searchBT != null)
                {
                    _searchBT.Click += searchBT_Click;
                }
            }
        }

        internal virtual System.Windows.Forms.GroupBox groupBox2
        {
            get
            {
                return _groupBox2;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                if (_groupBox2 != null)
                {
                }

                _groupBox2 = value;
                if (_groupBox2 != null)
                {
                }
            }
        }

        internal virtual System.Windows.Forms.Button stopOptimizeBT
        {
            get
            {
                return _stopOptimizeBT;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                if (_stopOptimizeBT != null)
                {
                    _stopOptimizeBT.Click -= stopOptimizeBT_Click;
                }

                _stopOptimizeBT = value;
                if (_stopOptimizeBT != null)
                {
                    _stopOptimizeBT.Click += stopOptimizeBT_Click;
                }
            }
        }

        internal virtual System.Windows.Forms.Label OptimizeProgress
        {
            get
            {
                return _OptimizeProgress;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                if (_OptimizeProgress != null)
                {
                }

                _OptimizeProgress = value;
                if (_OptimizeProgress != null)
                {
                }
            }
        }

        internal virtual System.Windows.Forms.Button indexBT
        {
            get
            {
                return _indexBT;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                if (_indexBT != null)
                {
                    _indexBT.Click -= indexBT_Click;
                }

                _indexBT = value;
                if (_indexBT != null)
                {
                    _indexBT.Click += indexBT_Click;
                }
            }
        }

        internal virtual System.Windows.Forms.GroupBox groupBox1
        {
            get
            {
                return _groupBox1;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                if (_groupBox1 != null)
                {
                }

                _groupBox1 = value;
                if (_groupBox1 != null)
                {
                }
            }
        }

        internal virtual System.Windows.Forms.Label label4
        {
            get
            {
                return _label4;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                if (_label4 != null)
                {
                }

                _label4 = value;
                if (_label4 != null)
                {
                }
            }
        }

        internal virtual System.Windows.Forms.Button stopCrawlBT
        {
            get
            {
                return _stopCrawlBT;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                if (_stopCrawlBT != null)
                {
                    _stopCrawlBT.Click -= stopCrawlBT_Click;
                }

                _stopCrawlBT = value;
                if (_stopCrawlBT != null)
                {
                    _stopCrawlBT.Click += stopCrawlBT_Click;
                }
            }
        }

        internal virtual System.Windows.Forms.Label crawlProgress
        {
            get
            {
                return _crawlProgress;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                if (_crawlProgress != null)
                {
                }

                _crawlProgress = value;
                if (_crawlProgress != null)
                {
                }
            }
        }

        internal virtual System.Windows.Forms.Button crawlBT
        {
            get
            {
                return _crawlBT;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                if (_crawlBT != null)
                {
                    _crawlBT.Click -= crawlBT_Click;
                }

                _crawlBT = value;
                if (_crawlBT != null)
                {
                    _crawlBT.Click += crawlBT_Click;
                }
            }
        }

        internal virtual System.Windows.Forms.TextBox crawlURLTB
        {
            get
            {
                return _crawlURLTB;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                if (_crawlURLTB != null)
                {
                }

                _crawlURLTB = value;
                if (_crawlURLTB != null)
                {
                }
            }
        }

        internal virtual System.Windows.Forms.TextBox knownDocsTB
        {
            get
            {
                return _knownDocsTB;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                if (_knownDocsTB != null)
                {
                }

                _knownDocsTB = value;
                if (_knownDocsTB != null)
                {
                }
            }
        }

        internal virtual System.Windows.Forms.Label label1
        {
            get
            {
                return _label1;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                if (_label1 != null)
                {
                }

                _label1 = value;
                if (_label1 != null)
                {
                }
            }
        }

        internal virtual System.Windows.Forms.Label Label5
        {
            get
            {
                return _Label5;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                if (_Label5 != null)
                {
                }

                _Label5 = value;
                if (_Label5 != null)
                {
                }
            }
        }

        /// <summary>
        /// Each control is assigned through its property, so the setters wire the Click and
        /// CheckedChanged handlers as the controls are created. Layout is suspended on the group
        /// boxes and the form until every control is placed. stopCrawlBT starts disabled.
        /// </summary>
        [System.Diagnostics.DebuggerStepThrough()]
        private void InitializeComponent()
        {
            checkBox1 = new System.Windows.Forms.CheckBox();
            deleteIndexBT = new System.Windows.Forms.Button();
            groupBox3 = new System.Windows.Forms.GroupBox();
            label3 = new System.Windows.Forms.Label();
            licenseTB = new System.Windows.Forms.TextBox();
            resultsTB = new System.Windows.Forms.TextBox();
            label2 = new System.Windows.Forms.Label();
            queryTB = new System.Windows.Forms.TextBox();
            searchBT = new System.Windows.Forms.Button();
            groupBox2 = new System.Windows.Forms.GroupBox();
            stopOptimizeBT = new System.Windows.Forms.Button();
            OptimizeProgress = new System.Windows.Forms.Label();
            indexBT = new System.Windows.Forms.Button();
            groupBox1 = new System.Windows.Forms.GroupBox();
            label4 = new System.Windows.Forms.Label();
            stopCrawlBT = new System.Windows.Forms.Button();
            crawlProgress = new System.Windows.Forms.Label();
            crawlBT = new System.Windows.Forms.Button();
            crawlURLTB = new System.Windows.Forms.TextBox();
            knownDocsTB = new System.Windows.Forms.TextBox();
            label1 = new System.Windows.Forms.Label();
            launchDBBT = new System.Windows.Forms.Button();
            Label5 = new System.Windows.Forms.Label();
            groupBox3.SuspendLayout();
            groupBox2.SuspendLayout();
            groupBox1.SuspendLayout();
            SuspendLayout();
            // 
            // checkBox1
            // 
            checkBox1.FlatStyle = System.Windows.Forms.FlatStyle.System;
            checkBox1.Location = new System.Drawing.Point(112, 40);
            checkBox1.Name = "checkBox1";
            checkBox1.TabIndex = 12;
            checkBox1.Text = "Logging";
            // 
            // deleteIndexBT
            // 
            deleteIndexBT.FlatStyle = System.Windows.Forms.FlatStyle.System;
            deleteIndexBT.Location = new System.Drawing.Point(16, 40);
            deleteIndexBT.Name = "deleteIndexBT";
            deleteIndexBT.Size = new System.Drawing.Size(80, 23);
            deleteIndexBT.TabIndex = 11;
            deleteIndexBT.Text = "Delete index";
            // 
            // groupBox3
            // 
            groupBox3.Controls.Add(label3);
            groupBox3.Controls.Add(licenseTB);
            groupBox3.Controls.Add(resultsTB);
            groupBox3.Controls.Add(label2);
            groupBox3.Controls.Add(queryTB);
            groupBox3.Controls.Add(searchBT);
            groupBox3.Controls.Add(Label5);
            groupBox3.FlatStyle = System.Windows.Forms.FlatStyle.System;
            groupBox3.Location = new System.Drawing.Point(424, 72);
            groupBox3.Name = "groupBox3";
            groupBox3.Size = new System.Drawing.Size(496, 472);
            groupBox3.TabIndex = 10;
            groupBox3.TabStop = false;
            groupBox3.Text = "Search";
            // 
            // label3
            // 
            label3.Location = new System.Drawing.Point(16, 64);
            label3.Name = "label3";
            label3.Size = new System.Drawing.Size(72, 23);
            label3.TabIndex = 5;
            label3.Text = "License key:";
            // 
            // licenseTB
            // 
            licenseTB.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.0f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)0));
            licenseTB.Location = new System.Drawing.Point(104, 64);
            licenseTB.Name = "licenseTB";
            licenseTB.Size = new System.Drawing.Size(376, 18);
            licenseTB.TabIndex = 4;
            licenseTB.Text = "";
            // 
            // resultsTB
            // 
            resultsTB.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.0f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)0));
            resultsTB.Location = new System.Drawing.Point(16, 104);
            resultsTB.Multiline = true;
            resultsTB.Name = "resultsTB";
            resultsTB.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            resultsTB.Size = new System.Drawing.Size(472, 360);
            resultsTB.TabIndex = 3;
            resultsTB.Text = "Results:";
            // 
            // label2
            // 
            label2.Location = new System.Drawing.Point(16, 24);
            label2.Name = "label2";
            label2.Size = new System.Drawing.Size(80, 23);
            label2.TabIndex = 2;
            label2.Text = "Search query:";
            // 
            // queryTB
            // 
            queryTB.Location = new System.Drawing.Point(104, 24);
            queryTB.Name = "queryTB";
            queryTB.Size = new System.Drawing.Size(296, 20);
            queryTB.TabIndex = 1;
            queryTB.Text = "";
            // 
            // searchBT
            // 
            searchBT.FlatStyle = System.Windows.Forms.FlatStyle.System;
            searchBT.Location = new System.Drawing.Point(408, 24);
            searchBT.Name = "searchBT";
            searchBT.Size = new System.Drawing.Size(80, 23);
            searchBT.TabIndex = 0;
            searchBT.Text = "Search";
            // 
            // groupBox2
            // 
            groupBox2.Controls.Add(stopOptimizeBT);
            groupBox2.Controls.Add(OptimizeProgress);
            groupBox2.Controls.Add(indexBT);
            groupBox2.FlatStyle = System.Windows.Forms.FlatStyle.System;
            groupBox2.Location = new System.Drawing.Point(8, 464);
            groupBox2.Name = "groupBox2";
            groupBox2.Size = new System.Drawing.Size(408, 80);
            groupBox2.TabIndex = 9;
            groupBox2.TabStop = false;
            groupBox2.Text = "Index";
            // 
            // stopOptimizeBT
            // 
            stopOptimizeBT.FlatStyle = System.Windows.Forms.FlatStyle.System;
            stopOptimizeBT.Location = new System.Drawing.Point(320, 48);
            stopOptimizeBT.Name = "stopOptimizeBT";
            stopOptimizeBT.Size = new System.Drawing.Size(80, 23);
            stopOptimizeBT.TabIndex = 2;
            stopOptimizeBT.Text = "Stop Optimize";
            // 
            // OptimizeProgress
            // 
            OptimizeProgress.Location = new System.Drawing.Point(16, 24);
            OptimizeProgress.Name = "OptimizeProgress";
            OptimizeProgress.Size = new System.Drawing.Size(296, 48);
            OptimizeProgress.TabIndex = 1;
            // 
            // indexBT
            // 
            indexBT.FlatStyle = System.Windows.Forms.FlatStyle.System;
            indexBT.Location = new System.Drawing.Point(320, 16);
            indexBT.Name = "indexBT";
            indexBT.Size = new System.Drawing.Size(80, 23);
            indexBT.TabIndex = 0;
            indexBT.Text = "Optimize Index";
            // 
            // groupBox1
            // 
            groupBox1.Controls.Add(label4);
            groupBox1.Controls.Add(stopCrawlBT);
            groupBox1.Controls.Add(crawlProgress);
            groupBox1.Controls.Add(crawlBT);
            groupBox1.Controls.Add(crawlURLTB);
            groupBox1.Controls.Add(knownDocsTB);
            groupBox1.FlatStyle = System.Windows.Forms.FlatStyle.System;
            groupBox1.Location = new System.Drawing.Point(8, 72);
            groupBox1.Name = "groupBox1";
            groupBox1.Size = new System.Drawing.Size(408, 384);
            groupBox1.TabIndex = 8;
            groupBox1.TabStop = false;
            groupBox1.Text = "Crawl";
            // 
            // label4
            // 
            label4.Location = new System.Drawing.Point(16, 72);
            label4.Name = "label4";
            label4.Size = new System.Drawing.Size(288, 16);
            label4.TabIndex = 5;
            label4.Text = "Documents in database";
            // 
            // stopCrawlBT
            // 
            stopCrawlBT.Enabled = false;
            stopCrawlBT.FlatStyle = System.Windows.Forms.FlatStyle.System;
            stopCrawlBT.Location = new System.Drawing.Point(320, 56);
            stopCrawlBT.Name = "stopCrawlBT";
            stopCrawlBT.Size = new System.Drawing.Size(80, 23);
            stopCrawlBT.TabIndex = 4;
            stopCrawlBT.Text = "Stop Crawl";
            // 
            // crawlProgress
            // 
            crawlProgress.Location = new System.Drawing.Point(16, 48);
            crawlProgress.Name = "crawlProgress";
            crawlProgress.Size = new System.Drawing.Size(296, 24);
            crawlProgress.TabIndex = 3;
            // 
            // crawlBT
            // 
            crawlBT.FlatStyle = System.Windows.Forms.FlatStyle.System;
            crawlBT.Location = new System.Drawing.Point(320, 24);
            crawlBT.Name = "crawlBT";
            crawlBT.Size = new System.Drawing.Size(80, 23);
            crawlBT.TabIndex = 2;
            crawlBT.Text = "Start Crawl";
            // 
            // crawlURLTB
            // 
            crawlURLTB.Location = new System.Drawing.Point(16, 24);
            crawlURLTB.Name = "crawlURLTB";
            crawlURLTB.Size = new System.Drawing.Size(296, 20);
            crawlURLTB.TabIndex = 1;
            crawlURLTB.Text = "http://localhost/Zallavio_Search_ASP.NET_VB/WoWDemoWebSite/";
            // 
            // knownDocsTB
            // 
            knownDocsTB.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.0f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)0));
            knownDocsTB.Location = new System.Drawing.Point(16, 96);
            knownDocsTB.Multiline = true;
            knownDocsTB.Name = "knownDocsTB";
            knownDocsTB.ReadOnly = true;
            knownDocsTB.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            knownDocsTB.Size = new System.Drawing.Size(384, 280);
            knownDocsTB.TabIndex = 3;
            knownDocsTB.Text = "Known documents";
            knownDocsTB.WordWrap = false;
            // 
            // label1
            // 
            label1.Location = new System.Drawing.Point(8, 8);
            label1.Name = "label1";
            label1.Size = new System.Drawing.Size(688, 32);
            label1.TabIndex = 7;
            label1.Text = "This demo is intended to give an overview of how to programmatically work with the search engine, it is not a user friendly indexing tool Please run Crawl, then Optimize and then Search.";
            // 
            // launchDBBT
            // 
            launchDBBT.FlatStyle = System.Windows.Forms.FlatStyle.System;
            launchDBBT.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25f, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)0));
            launchDBBT.Location = new System.Drawing.Point(175, 40);
            launchDBBT.Name = "launchDBBT";
            launchDBBT.Size = new System.Drawing.Size(166, 23);
            launchDBBT.TabIndex = 13;
            launchDBBT.Text = "Launch DB Import Form";
            // 
            // Label5
            // 
            Label5.Location = new System.Drawing.Point(16, 88);
            Label5.Name = "Label5";
            Label5.Size = new System.Drawing.Size(456, 16);
            Label5.TabIndex = 8;
            // 
            // Form1
            // 
            AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            ClientSize = new System.Drawing.Size(928, 555);
            Controls.Add(launchDBBT);
            Controls.Add(checkBox1);
            Controls.Add(deleteIndexBT);
            Controls.Add(groupBox3);
            Controls.Add(groupBox2);
            Controls.Add(groupBox1);
            Controls.Add(label1);
            Name = "Form1";
            Text = "Form1";
            groupBox3.ResumeLayout(false);
            groupBox2.ResumeLayout(false);
            groupBox1.ResumeLayout(false);
            ResumeLayout(false);
        }

        /// <summary>
        /// The shared configuration is built first because UpdateKnownDocs and the checkbox both
        /// read it. The handler then loads the document list, mirrors the logging setting into the
        /// checkbox, and fills the license box with one of two texts depending on the license
        /// level.
        /// </summary>
        public void on_load(object sender, System.EventArgs e)
        {
            _configuration = new Zallavio.SearchEngine.Configuration();
            UpdateKnownDocs();
            // If this changes the box, CheckedChanged writes the same value back to the
            // configuration, which leaves it unchanged.
            checkBox1.Checked = Configuration.Logging;
            var level = new Zallavio.SearchEngine.LicenseLevel();
            if (level.Level == Zallavio.SearchEngine.LicenseType.Premium)
            {
                licenseTB.Text = "YOUR_PREMIUM_LICENSE_KEY";
            }
            else
            {
                licenseTB.Text = "YOUR_LICENSE_KEY";
            }
        }
        
        /// <summary>
        /// Windows Forms needs the main thread to be single-threaded apartment.
        /// </summary>
        [System.STAThreadAttribute()]
        public static void Main()
        {
            System.Windows.Forms.Application.EnableVisualStyles();
            System.Windows.Forms.Application.Run(new Form1());
        }

        /// <summary>
        /// Each click opens a new modeless import window; OnClosing finds these windows through
        /// Application.OpenForms rather than through a stored reference.
        /// </summary>
        private void launchDBBT_Click(object sender, System.EventArgs e)
        {
            var dbImportForm = new global::Programmatic_VB.NET.DB_Import_Form();
            dbImportForm.Show();
        }
    }
}
