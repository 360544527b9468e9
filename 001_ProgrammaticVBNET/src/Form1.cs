/*
 * A Windows Forms window that works a search engine index: it crawls a website into the index,
 * optimizes the index, deletes every indexed document, lists the documents it knows and runs
 * queries against it. Crawl and optimize each start a worker thread and an updater thread. The
 * updater polls progress from the shared indexer field every 100 ms until the worker sets its
 * finished flag. Workers touch controls only through Invoke with the ControlEnabler or TextUpdater
 * delegates. Each operation sets Configuration.IndexDirectory to indexDir before opening an index.
 * A disabled crawl, optimize or delete button is the busy marker that OnClosing checks.
 */
using System.Diagnostics;
using System.Windows.Forms;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;
using Zallavio.SearchEngine;
namespace Programmatic_VB.NET
{
	public class Form1 : Form
	{
		/// <summary>
		/// Stays null until on_load creates it, so every handler that reads Configuration depends
		/// on Load having already run.
		/// </summary>
		private Zallavio.SearchEngine.Configuration _configuration;
		internal Zallavio.SearchEngine.Configuration Configuration
		{
			get { return _configuration; }
		}

		/// <summary>
		/// Replaced on each crawl or optimize start, and read meanwhile by that operation's worker
		/// and updater threads.
		/// </summary>
		private Zallavio.SearchEngine.Index.DocumentIndex indexer;
		/// <summary>
		/// Set in the constructor to a relative path, so it resolves against the process's current
		/// directory, not the executable's folder.
		/// </summary>
		private string indexDir;
		//this should be a path to a writeable directory, such as App_Data

		private bool crawlerFinished;
		/// <summary>
		/// Each flag is cleared by its click handler before the threads start and set by the worker
		/// when it is done; the matching updater loops until it reads true.
		/// </summary>
		private bool OptimizerFinished;

		private System.ComponentModel.IContainer components;
		private static List<WeakReference> __ENCList = new List<WeakReference>();

		private Button _launchDBBT;

		/// <summary>
		/// The setter moves the Click handler from the old button to the new one. Delegates with
		/// the same target and method compare equal, so the freshly built handler still removes the
		/// earlier subscription.
		/// </summary>
		private Button launchDBBT
		{
			[DebuggerNonUserCode()]
			get { return _launchDBBT; }
			[DebuggerNonUserCode(), MethodImpl(MethodImplOptions.Synchronized)]
			set
			{
				EventHandler handler = new EventHandler(launchDBBT_Click);
				if (_launchDBBT != null)
				{
					_launchDBBT.Click -= handler;
				}
				_launchDBBT = value;
				if (_launchDBBT != null)
				{
					_launchDBBT.Click += handler;
				}
			}
		}

		/// <summary>
		/// Runs on the UI thread and returns at once; the crawl itself runs on RunCrawl's thread.
		/// </summary>
		private void crawlBT_Click(System.Object sender, System.EventArgs e)
		{
			Configuration.IndexDirectory = indexDir;
			// The indexer field is shared. RunCrawl, RunCrawlUpdater and stopCrawlBT_Click all use
			// this instance; Optimize stays disabled until the crawl ends.
			indexer = new Zallavio.SearchEngine.Index.DocumentIndex(Configuration);
			crawlerFinished = false;

			//start the crawler
			Thread RunCrawlThread = new Thread(RunCrawl);
			RunCrawlThread.Start();

			//start the crawl updater
			Thread RunCrawlUpdaterThread = new Thread(RunCrawlUpdater);
			RunCrawlUpdaterThread.Start();

			//make buttons appropriately enabled
			stopCrawlBT.Enabled = true;
			crawlBT.Enabled = false;
			indexBT.Enabled = false;
		}

		/// <summary>
		/// Runs on a worker thread. The crawl URL is read through Invoke because control properties
		/// must be read on the UI thread; Invoke blocks until the lambda has returned the text.
		/// </summary>
		public void RunCrawl()
		{
			//try to index any web pages accessible from crawlURLTB
			try
			{
				indexer.Import(new Zallavio.SearchEngine.DataAccess.IndexableSourceRecords.WebsiteBasedIndexableSourceRecord((string)Invoke(new Func<string>(() => crawlURLTB.Text))));
			}
			catch (Exception ex)
			{
				System.Windows.Forms.MessageBox.Show("An error occurred: " + ex.Message);
			}
			finally
			{
				//close the indexer, regardless of whether an exception occurs or not
				indexer.Close();
			}
			// Reached after both success and a caught exception, so the updater loop always gets
			// its stop signal.
			crawlerFinished = true;

			//set crawl buttons correctly
			Invoke(new ControlEnabler(this.ControlEnable), new object[] {stopCrawlBT, false});
			Invoke(new ControlEnabler(this.ControlEnable), new object[] {crawlBT, true});
			Invoke(new ControlEnabler(this.ControlEnable), new object[] {indexBT, true});

			//alert that crawl has finished
			System.Windows.Forms.MessageBox.Show("Crawl ended");

			//update known documents
			UpdateKnownDocs();
		}

		/// <summary>
		/// Sleeps before each update, so at most one more label write can follow the crawl's end.
		/// It reads ItemsImported from the indexer instance that crawlBT_Click stored.
		/// </summary>
		public void RunCrawlUpdater()
		{
			while (!crawlerFinished)
			{
				Thread.Sleep(100);
				//wait 1/10 of a second
				Invoke(new TextUpdater(this.TextUpdate), new object[] {crawlProgress, indexer.ItemsImported + " links imported"});
			}
		}

		/// <summary>
		/// Asks the shared indexer to cancel; RunCrawl's close, button reset and refresh steps
		/// still run once Import returns.
		/// </summary>
		private void stopCrawlBT_Click(System.Object sender, System.EventArgs e)
		{
			indexer.Cancel();
		}

		/// <summary>
		/// Invoke target for TextUpdater. The ref parameter is never reassigned, only its Text is
		/// set.
		/// </summary>
		private void TextUpdate(ref System.Windows.Forms.Control l, string text)
		{
			l.Text = text;
		}

		/// <summary>
		/// Invoke target for ControlEnabler; it only sets Enabled.
		/// </summary>
		private void ControlEnable(ref System.Windows.Forms.Control l, bool enabled)
		{
			l.Enabled = enabled;
		}

		/// <summary>
		/// The disabled Delete button marks a delete in progress for OnClosing. RunDelete turns it
		/// back on.
		/// </summary>
		private void deleteIndexBT_Click(System.Object sender, System.EventArgs e)
		{
			deleteIndexBT.Enabled = false;
			deleteIndexBT.Text = "Deleting...";

			Thread RunDeleteThread = new Thread(RunDelete);
			RunDeleteThread.Start();
		}

		/// <summary>
		/// Uses its own DocumentIndex, so the shared indexer field is left alone. The instance is
		/// closed in finally only if its constructor succeeded.
		/// </summary>
		public void RunDelete()
		{
			Configuration.IndexDirectory = indexDir;
			Zallavio.SearchEngine.Index.DocumentIndex deleteIndexer = null;
			string message = "Index deleted";

			try
			{
				//Setup index
				deleteIndexer = new Zallavio.SearchEngine.Index.DocumentIndex(Configuration);

				//Seek out all indexed documents
				ArrayList docs = deleteIndexer.GetIndexedDocuments();

				//Delete each of them
				foreach (Zallavio.SearchEngine.Documents.Document doc in docs)
				{
					// Each document is removed by its absolute URI, one call per document in the
					// list taken before the loop.
					deleteIndexer.RemoveDocument(doc.Uri.AbsoluteUri);
				}
			}
			catch (Exception ex)
			{
				// A failure replaces the success text, so the dialog below shows either the error
				// or "Index deleted".
				message = "An error occurred: " + ex.Message;
			}
			finally
			{
				if (deleteIndexer != null)
					deleteIndexer.Close();
			}

			// The button is restored before the blocking message box, so the window can close even
			// while that box is still open.
			Invoke(new ControlEnabler(this.ControlEnable), new object[] {deleteIndexBT, true});
			Invoke(new TextUpdater(this.TextUpdate), new object[] {deleteIndexBT, "Delete"});

			System.Windows.Forms.MessageBox.Show(message);

			//update known documents
			UpdateKnownDocs();
		}

		/// <summary>
		/// Builds a fresh shared indexer for the optimize. Disabling both buttons blocks a crawl
		/// from replacing it before RunOptimize ends.
		/// </summary>
		private void indexBT_Click(System.Object sender, System.EventArgs e)
		{
			Configuration.IndexDirectory = indexDir;
			indexer = new Zallavio.SearchEngine.Index.DocumentIndex(Configuration);
			// Reset before either thread starts, so the updater polls until this optimize ends.
			OptimizerFinished = false;

			//start the index optimizer
			Thread RunOptimizeThread = new Thread(RunOptimize);
			RunOptimizeThread.Start();

			//start the optimize updater
			Thread RunOptimizeUpdaterThread = new Thread(RunOptimizeUpdater);
			RunOptimizeUpdaterThread.Start();
			indexBT.Enabled = false;
			crawlBT.Enabled = false;
		}

		public void RunOptimize()
		{
			try
			{
				indexer.Optimize();
				indexer.Close();

			}
			catch (Exception ex)
			{
				System.Windows.Forms.MessageBox.Show("An error occurred: " + ex.Message);
			}

			// Set whether or not Optimize threw, so RunOptimizeUpdater ends and writes "Finished".
			OptimizerFinished = true;

			Invoke(new ControlEnabler(this.ControlEnable), new object[] {stopCrawlBT, false});
			Invoke(new ControlEnabler(this.ControlEnable), new object[] {indexBT, true});
			Invoke(new ControlEnabler(this.ControlEnable), new object[] {crawlBT, true});

			System.Windows.Forms.MessageBox.Show("Optimize ended");

		}

		/// <summary>
		/// Below 100, the label shows the percentage; for example, 42 gives "42% built". At 100 or
		/// above, it shows OccurrenceCount with " indexed - saving...".
		/// </summary>
		public void RunOptimizeUpdater()
		{
			while (!OptimizerFinished)
			{
				Thread.Sleep(100);

				//wait 1/10 of a second
				if (indexer.OptimizeProgress < 100)
				{
					Invoke(new TextUpdater(this.TextUpdate), new object[] {OptimizeProgress, indexer.OptimizeProgress + "% built"});
				}
				else
				{
					Invoke(new TextUpdater(this.TextUpdate), new object[] {OptimizeProgress, indexer.OccurrenceCount + " indexed - saving..."});
				}
			}
			Invoke(new TextUpdater(this.TextUpdate), new object[] {OptimizeProgress, "Finished"});
		}

		/// <summary>
		/// Cancels through the same shared indexer field that indexBT_Click last set.
		/// </summary>
		private void stopOptimizeBT_Click(System.Object sender, System.EventArgs e)
		{
			indexer.Cancel();
		}


		/// <summary>
		/// Runs synchronously on the UI thread, so the window does not respond until Search
		/// returns.
		/// </summary>
		private void searchBT_Click(System.Object sender, System.EventArgs e)
		{
			Configuration.IndexDirectory = indexDir;

			try
			{
				string results = "";

				//SearchAgent is not thread safe, so a new one must be
				//created for each new search thread
				Zallavio.SearchEngine.Search.SearchAgent agent = new Zallavio.SearchEngine.Search.SearchAgent(licenseTB.Text, Configuration);

				//setup search params 
				Zallavio.SearchEngine.Search.SearchResult searchResult = agent.Search(queryTB.Text, 1, 50);
				// Each hit's URI string is followed by a blank line. An empty result set replaces
				// the text with "No results found".
				foreach (Zallavio.SearchEngine.Search.ResultItem resultItem in searchResult)
				{
					results = results + resultItem.UriString + "\r\n\r\n";
				}

				if (searchResult.Count == 0)
					results = "No results found";

				resultsTB.Text = results;
				// Label5 lists the ignored words comma-separated, or is cleared when there are
				// none, so text from an earlier search does not linger.
				if (searchResult.IgnoredWords.Count > 0)
					Label5.Text = "Ignored words: " + searchResult.IgnoredWords.ToCommaDelimitedString();
				else
				{
					Label5.Text = "";
				}
			}

			catch (Exception ex)
			{
				System.Windows.Forms.MessageBox.Show("An error occurred: " + ex.Message);
			}
		}

		/// <summary>
		/// Setting Checked in on_load also raises this event, which writes the value just read back
		/// into Configuration.
		/// </summary>
		private void checkBox1_CheckedChanged(System.Object sender, System.EventArgs e)
		{
			Configuration.Logging = checkBox1.Checked;
		}


		/// <summary>
		/// Called from on_load on the UI thread and from the crawl and delete workers. The final
		/// write goes through Invoke, which runs directly when already on the UI thread.
		/// </summary>
		public void UpdateKnownDocs()
		{
			Configuration.IndexDirectory = indexDir;
			try
			{
				// Its own instance, so the shared indexer field of a running crawl or optimize stays.
				Zallavio.SearchEngine.Index.DocumentIndex indexer = new Zallavio.SearchEngine.Index.DocumentIndex(Configuration);
				string results = "";

				// Each document URI is followed by a blank line. An empty index shows "No
				// documents in index" instead.
				ArrayList docs = indexer.GetIndexedDocuments();
				foreach (Zallavio.SearchEngine.Documents.Document doc in docs)
				{
					results = results + doc.Uri.ToString() + "\r\n\r\n";
				}

				indexer.Close();

				if (docs.Count == 0)
					results = "No documents in index";

				Invoke(new TextUpdater(this.TextUpdate), new object[] {knownDocsTB, results});
			}

			catch (Exception ex)
			{
				System.Windows.Forms.MessageBox.Show("An error occurred: " + ex.Message);
			}
		}

        #region Windows Form Designer generated code	
        /// <summary>
        /// indexDir is set before InitializeComponent, and Load is subscribed before it, so on_load
        /// finds both ready.
        /// </summary>
        public Form1()  {
            Load += new System.EventHandler(on_load);
            // Locked because the list is static and shared by every instance. A weak reference
            // keeps the list from holding the form alive.
            lock (__ENCList)
                __ENCList.Add(new WeakReference(this));
            indexDir = "..\\IndexDirectory";

            //InitializeComponent here:

            InitializeComponent();
        }//New

        //Form overrides dispose to clean up the component list.
        [DebuggerNonUserCode()]
		protected override void Dispose(bool disposing) {
            // Disposes the components container only on an explicit Dispose and only if one was
            // assigned, then lets the base form release its own resources.
            if (disposing) {
                if ((components != null)) {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }//Dispose

		/// <summary>
		/// The window stays open while a crawl, optimize or delete runs, since its threads still
		/// write to it; they release the index when they end. Otherwise the import dialogs close
		/// first, and one that is importing keeps this window open too.
		/// </summary>
		protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
		{
			if (!crawlBT.Enabled || !indexBT.Enabled || !deleteIndexBT.Enabled)
				e.Cancel = true;
			else
			{
				// The open forms are copied first because closing one removes it from
				// Application.OpenForms during the loop.
				foreach (Form form in new ArrayList(Application.OpenForms))
				{
					if (form is DB_Import_Form)
					{
						form.Close();
						// A modeless form that actually closes is disposed. One still undisposed
						// refused to close, so this window's close is cancelled too.
						e.Cancel = e.Cancel || !form.IsDisposed;
					}
				}
			}
			base.OnClosing(e);
		}

		private CheckBox _checkBox1;
		/// <summary>
		/// Same handler rewiring as launchDBBT, here for CheckedChanged.
		/// </summary>
		internal virtual CheckBox checkBox1
		{
			[DebuggerNonUserCode()]
			get { return _checkBox1; }
			[DebuggerNonUserCode(), MethodImpl(MethodImplOptions.Synchronized)]
			set
			{
				EventHandler handler = checkBox1_CheckedChanged;
				if (_checkBox1 != null)
				{
					_checkBox1.CheckedChanged -= handler;
				}

				_checkBox1 = value;
				if (_checkBox1 != null)
				{
					_checkBox1.CheckedChanged += handler;
				}
			}
		}
		private Label _Label5;
		/// <summary>
		/// Plain stored control with no event wiring. The other label, text box and group box
		/// properties below follow the same pattern.
		/// </summary>
		internal virtual Label Label5 {
            [DebuggerNonUserCode()]
			get { return _Label5; }
            [DebuggerNonUserCode(), MethodImpl(MethodImplOptions.Synchronized)]
			set { _Label5 = value; }
        }
		private Label _label1;
		internal virtual Label label1 {
            [DebuggerNonUserCode()]
			get { return _label1; }
            [DebuggerNonUserCode(), MethodImpl(MethodImplOptions.Synchronized)]
			set { _label1 = value; }
        }
		private Button _deleteIndexBT;
		/// <summary>
		/// Rewires Click to deleteIndexBT_Click whenever the button is replaced.
		/// </summary>
		internal virtual Button deleteIndexBT
		{
			[DebuggerNonUserCode()]
			get { return _deleteIndexBT; }
			[DebuggerNonUserCode(), MethodImpl(MethodImplOptions.Synchronized)]
			set
			{
				EventHandler handler = deleteIndexBT_Click;
				if (_deleteIndexBT != null)
				{
					_deleteIndexBT.Click -= handler;
				}

				_deleteIndexBT = value;
				if (_deleteIndexBT != null)
				{
					_deleteIndexBT.Click += handler;
				}
			}
		}
		private GroupBox _groupBox3;
		internal virtual GroupBox groupBox3 {
            [DebuggerNonUserCode()]
			get { return _groupBox3; }
            [DebuggerNonUserCode(), MethodImpl(MethodImplOptions.Synchronized)]
			set { _groupBox3 = value; }
        }
		private Label _label3;
		internal virtual Label label3 {
            [DebuggerNonUserCode()]
			get { return _label3; }
            [DebuggerNonUserCode(), MethodImpl(MethodImplOptions.Synchronized)]
			set { _label3 = value; }
        }
		private TextBox _licenseTB;
		internal virtual TextBox licenseTB {
            [DebuggerNonUserCode()]
			get { return _licenseTB; }
            [DebuggerNonUserCode(), MethodImpl(MethodImplOptions.Synchronized)]
			set { _licenseTB = value; }
        }
		private TextBox _resultsTB;
		internal virtual TextBox resultsTB {
            [DebuggerNonUserCode()]
			get { return _resultsTB; }
            [DebuggerNonUserCode(), MethodImpl(MethodImplOptions.Synchronized)]
			set { _resultsTB = value; }
        }
		private Label _label2;
		internal virtual Label label2 {
            [DebuggerNonUserCode()]
			get { return _label2; }
            [DebuggerNonUserCode(), MethodImpl(MethodImplOptions.Synchronized)]
			set { _label2 = value; }
        }
		private TextBox _queryTB;
		internal virtual TextBox queryTB {
            [DebuggerNonUserCode()]
			get { return _queryTB; }
            [DebuggerNonUserCode(), MethodImpl(MethodImplOptions.Synchronized)]
			set { _queryTB = value; }
        }
		private Button _searchBT;
		/// <summary>
		/// Rewires Click to searchBT_Click whenever the button is replaced.
		/// </summary>
		internal virtual Button searchBT
		{
			[DebuggerNonUserCode()]
			get { return _searchBT; }
			[DebuggerNonUserCode(), MethodImpl(MethodImplOptions.Synchronized)]
			set
			{
				EventHandler handler = searchBT_Click;
				if (_searchBT != null)
				{
					_searchBT.Click -= handler;
				}

				_searchBT = value;
				if (_searchBT != null)
				{
					_searchBT.Click += handler;
				}
			}
		}
		private GroupBox _groupBox2;
		internal virtual GroupBox groupBox2 {
            [DebuggerNonUserCode()]
			get { return _groupBox2; }
            [DebuggerNonUserCode(), MethodImpl(MethodImplOptions.Synchronized)]
			set { _groupBox2 = value; }
        }
		private Label _OptimizeProgress;
		internal virtual Label OptimizeProgress {
            [DebuggerNonUserCode()]
			get { return _OptimizeProgress; }
            [DebuggerNonUserCode(), MethodImpl(MethodImplOptions.Synchronized)]
			set { _OptimizeProgress = value; }
        }
		private Button _indexBT;
		/// <summary>
		/// Rewires Click to indexBT_Click, which starts the optimize.
		/// </summary>
		internal virtual Button indexBT
		{
			[DebuggerNonUserCode()]
			get { return _indexBT; }
			[DebuggerNonUserCode(), MethodImpl(MethodImplOptions.Synchronized)]
			set
			{
				EventHandler handler = indexBT_Click;
				if (_indexBT != null)
				{
					_indexBT.Click -= handler;
				}

				_indexBT = value;
				if (_indexBT != null)
				{
					_indexBT.Click += handler;
				}
			}
		}
		private GroupBox _groupBox1;
		internal virtual GroupBox groupBox1 {
            [DebuggerNonUserCode()]
			get { return _groupBox1; }
            [DebuggerNonUserCode(), MethodImpl(MethodImplOptions.Synchronized)]
			set { _groupBox1 = value; }
        }
		private Label _label4;
		internal virtual Label label4 {
            [DebuggerNonUserCode()]
			get { return _label4; }
            [DebuggerNonUserCode(), MethodImpl(MethodImplOptions.Synchronized)]
			set { _label4 = value; }
        }
		private Button _stopCrawlBT;
		/// <summary>
		/// Rewires Click to stopCrawlBT_Click, which cancels through the shared indexer.
		/// </summary>
		internal virtual Button stopCrawlBT
		{
			[DebuggerNonUserCode()]
			get { return _stopCrawlBT; }
			[DebuggerNonUserCode(), MethodImpl(MethodImplOptions.Synchronized)]
			set
			{
				EventHandler handler = stopCrawlBT_Click;
				if (_stopCrawlBT != null)
				{
					_stopCrawlBT.Click -= handler;
				}

				_stopCrawlBT = value;
				if (_stopCrawlBT != null)
				{
					_stopCrawlBT.Click += handler;
				}
			}
		}
		private Label _crawlProgress;
		internal virtual Label crawlProgress {
            [DebuggerNonUserCode()]
			get { return _crawlProgress; }
            [DebuggerNonUserCode(), MethodImpl(MethodImplOptions.Synchronized)]
			set { _crawlProgress = value; }
        }
		private Button _crawlBT;
		/// <summary>
		/// Rewires Click to crawlBT_Click, which starts the crawl.
		/// </summary>
		internal virtual Button crawlBT
		{
			[DebuggerNonUserCode()]
			get { return _crawlBT; }
			[DebuggerNonUserCode(), MethodImpl(MethodImplOptions.Synchronized)]
			set
			{
				EventHandler handler = crawlBT_Click;
				if (_crawlBT != null)
				{
					_crawlBT.Click -= handler;
				}

				_crawlBT = value;
				if (_crawlBT != null)
				{
					_crawlBT.Click += handler;
				}
			}
		}
		private TextBox _crawlURLTB;
		internal virtual TextBox crawlURLTB {
            [DebuggerNonUserCode()]
			get { return _crawlURLTB; }
            [DebuggerNonUserCode(), MethodImpl(MethodImplOptions.Synchronized)]
			set { _crawlURLTB = value; }
        }
		private TextBox _knownDocsTB;
		internal virtual TextBox knownDocsTB {
            [DebuggerNonUserCode()]
			get { return _knownDocsTB; }
            [DebuggerNonUserCode(), MethodImpl(MethodImplOptions.Synchronized)]
			set { _knownDocsTB = value; }
        }



        //NOTE: The following procedure is required by the Windows Form Designer
        //It can be modified using the Windows Form Designer. 
        //Do not modify it using the code editor.
        [DebuggerStepThrough()]
		private void InitializeComponent() {
            this.checkBox1 = new System.Windows.Forms.CheckBox();
            this.deleteIndexBT = new System.Windows.Forms.Button();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.label3 = new System.Windows.Forms.Label();
            this.licenseTB = new System.Windows.Forms.TextBox();
            this.resultsTB = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.queryTB = new System.Windows.Forms.TextBox();
            this.searchBT = new System.Windows.Forms.Button();
            this.Label5 = new System.Windows.Forms.Label();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.OptimizeProgress = new System.Windows.Forms.Label();
            this.indexBT = new System.Windows.Forms.Button();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.label4 = new System.Windows.Forms.Label();
            this.stopCrawlBT = new System.Windows.Forms.Button();
            this.crawlProgress = new System.Windows.Forms.Label();
            this.crawlBT = new System.Windows.Forms.Button();
            this.crawlURLTB = new System.Windows.Forms.TextBox();
            this.knownDocsTB = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.launchDBBT = new System.Windows.Forms.Button();
            this.groupBox3.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            //
            //checkBox1
            //
            this.checkBox1.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.checkBox1.Location = new System.Drawing.Point(112, 40);
            this.checkBox1.Name = "checkBox1";
            this.checkBox1.Size = new System.Drawing.Size(104, 24);
            this.checkBox1.TabIndex = 12;
            this.checkBox1.Text = "Logging";
            //
            //deleteIndexBT
            //
            this.deleteIndexBT.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.deleteIndexBT.Location = new System.Drawing.Point(16, 40);
            this.deleteIndexBT.Name = "deleteIndexBT";
            this.deleteIndexBT.Size = new System.Drawing.Size(80, 23);
            this.deleteIndexBT.TabIndex = 11;
            this.deleteIndexBT.Text = "Delete index";
            //
            //groupBox3
            //
            this.groupBox3.Controls.Add(this.label3);
            this.groupBox3.Controls.Add(this.licenseTB);
            this.groupBox3.Controls.Add(this.resultsTB);
            this.groupBox3.Controls.Add(this.label2);
            this.groupBox3.Controls.Add(this.queryTB);
            this.groupBox3.Controls.Add(this.searchBT);
            this.groupBox3.Controls.Add(this.Label5);
            this.groupBox3.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.groupBox3.Location = new System.Drawing.Point(424, 72);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Size = new System.Drawing.Size(496, 472);
            this.groupBox3.TabIndex = 10;
            this.groupBox3.TabStop = false;
            this.groupBox3.Text = "Search";
            //
            //label3
            //
            this.label3.Location = new System.Drawing.Point(16, 64);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(72, 23);
            this.label3.TabIndex = 5;
            this.label3.Text = "License key:";
            //
            //licenseTB
            //
            this.licenseTB.Font = new System.Drawing.Font("Microsoft Sans Serif", 7f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, Conversions.ToByte(0));
            this.licenseTB.Location = new System.Drawing.Point(104, 64);
            this.licenseTB.Name = "licenseTB";
            this.licenseTB.Size = new System.Drawing.Size(376, 18);
            this.licenseTB.TabIndex = 4;
            //
            //resultsTB
            //
            this.resultsTB.Font = new System.Drawing.Font("Microsoft Sans Serif", 7f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, Conversions.ToByte(0));
            this.resultsTB.Location = new System.Drawing.Point(16, 104);
            this.resultsTB.Multiline = true;
            this.resultsTB.Name = "resultsTB";
            this.resultsTB.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.resultsTB.Size = new System.Drawing.Size(472, 360);
            this.resultsTB.TabIndex = 3;
            this.resultsTB.Text = "Results:";
            //
            //label2
            //
            this.label2.Location = new System.Drawing.Point(16, 24);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(80, 23);
            this.label2.TabIndex = 2;
            this.label2.Text = "Search query:";
            //
            //queryTB
            //
            this.queryTB.Location = new System.Drawing.Point(104, 24);
            this.queryTB.Name = "queryTB";
            this.queryTB.Size = new System.Drawing.Size(296, 20);
            this.queryTB.TabIndex = 1;
            //
            //searchBT
            //
            this.searchBT.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.searchBT.Location = new System.Drawing.Point(408, 24);
            this.searchBT.Name = "searchBT";
            this.searchBT.Size = new System.Drawing.Size(80, 23);
            this.searchBT.TabIndex = 0;
            this.searchBT.Text = "Search";
            //
            //Label5
            //
            this.Label5.Location = new System.Drawing.Point(16, 88);
            this.Label5.Name = "Label5";
            this.Label5.Size = new System.Drawing.Size(456, 16);
            this.Label5.TabIndex = 8;
            //
            //groupBox2
            //
            this.groupBox2.Controls.Add(this.OptimizeProgress);
            this.groupBox2.Controls.Add(this.indexBT);
            this.groupBox2.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.groupBox2.Location = new System.Drawing.Point(8, 464);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(408, 80);
            this.groupBox2.TabIndex = 9;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Index";
            //
            //OptimizeProgress
            //
            this.OptimizeProgress.Location = new System.Drawing.Point(16, 24);
            this.OptimizeProgress.Name = "OptimizeProgress";
            this.OptimizeProgress.Size = new System.Drawing.Size(296, 48);
            this.OptimizeProgress.TabIndex = 1;
            //
            //indexBT
            //
            this.indexBT.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.indexBT.Location = new System.Drawing.Point(320, 16);
            this.indexBT.Name = "indexBT";
            this.indexBT.Size = new System.Drawing.Size(80, 23);
            this.indexBT.TabIndex = 0;
            this.indexBT.Text = "Optimize Index";
            //
            //groupBox1
            //
            this.groupBox1.Controls.Add(this.label4);
            this.groupBox1.Controls.Add(this.stopCrawlBT);
            this.groupBox1.Controls.Add(this.crawlProgress);
            this.groupBox1.Controls.Add(this.crawlBT);
            this.groupBox1.Controls.Add(this.crawlURLTB);
            this.groupBox1.Controls.Add(this.knownDocsTB);
            this.groupBox1.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.groupBox1.Location = new System.Drawing.Point(8, 72);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(408, 384);
            this.groupBox1.TabIndex = 8;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Crawl";
            //
            //label4
            //
            this.label4.Location = new System.Drawing.Point(16, 72);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(288, 16);
            this.label4.TabIndex = 5;
            this.label4.Text = "Documents in database";
            //
            //stopCrawlBT
            //
            this.stopCrawlBT.Enabled = false;
            this.stopCrawlBT.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.stopCrawlBT.Location = new System.Drawing.Point(320, 56);
            this.stopCrawlBT.Name = "stopCrawlBT";
            this.stopCrawlBT.Size = new System.Drawing.Size(80, 23);
            this.stopCrawlBT.TabIndex = 4;
            this.stopCrawlBT.Text = "Stop Crawl";
            //
            //crawlProgress
            //
            this.crawlProgress.Location = new System.Drawing.Point(16, 48);
            this.crawlProgress.Name = "crawlProgress";
            this.crawlProgress.Size = new System.Drawing.Size(296, 24);
            this.crawlProgress.TabIndex = 3;
            //
            //crawlBT
            //
            this.crawlBT.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.crawlBT.Location = new System.Drawing.Point(320, 24);
            this.crawlBT.Name = "crawlBT";
            this.crawlBT.Size = new System.Drawing.Size(80, 23);
            this.crawlBT.TabIndex = 2;
            this.crawlBT.Text = "Start Crawl";
            //
            //crawlURLTB
            //
            this.crawlURLTB.Location = new System.Drawing.Point(16, 24);
            this.crawlURLTB.Name = "crawlURLTB";
            this.crawlURLTB.Size = new System.Drawing.Size(296, 20);
            this.crawlURLTB.TabIndex = 1;
            this.crawlURLTB.Text = "http://localhost:49094/Zallavio_Search_ASP.NET_VB/WoWDemoWebSite/";
            //
            //knownDocsTB
            //
            this.knownDocsTB.Font = new System.Drawing.Font("Microsoft Sans Serif", 7f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, Conversions.ToByte(0));
            this.knownDocsTB.Location = new System.Drawing.Point(16, 96);
            this.knownDocsTB.Multiline = true;
            this.knownDocsTB.Name = "knownDocsTB";
            this.knownDocsTB.ReadOnly = true;
            this.knownDocsTB.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.knownDocsTB.Size = new System.Drawing.Size(384, 280);
            this.knownDocsTB.TabIndex = 3;
            this.knownDocsTB.Text = "Known documents";
            this.knownDocsTB.WordWrap = false;
            //
            //label1
            //
            this.label1.Location = new System.Drawing.Point(8, 8);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(688, 32);
            this.label1.TabIndex = 7;
            this.label1.Text = "This demo is intended to give an overview of how to programmatically work with th" + "e search engine, it is not a user friendly indexing tool Please run Crawl, then " + "Optimize and then Search.";
            //
            //launchDBBT
            //
            this.launchDBBT.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25f, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, Conversions.ToByte(0));
            this.launchDBBT.Location = new System.Drawing.Point(175, 40);
            this.launchDBBT.Name = "launchDBBT";
            this.launchDBBT.Size = new System.Drawing.Size(166, 23);
            this.launchDBBT.TabIndex = 13;
            this.launchDBBT.Text = "Launch DB Import Form";
            //
            //Form1
            //
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(928, 555);
            this.Controls.Add(this.launchDBBT);
            this.Controls.Add(this.checkBox1);
            this.Controls.Add(this.deleteIndexBT);
            this.Controls.Add(this.groupBox3);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.label1);
            this.Name = "Form1";
            this.Text = "Form1";
            this.groupBox3.ResumeLayout(false);
            this.groupBox3.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        /// <summary>
        /// Configuration must exist before UpdateKnownDocs, which reads it to open the index.
        /// </summary>
        public void on_load(object sender, System.EventArgs e) {
			_configuration = new Zallavio.SearchEngine.Configuration();

			//update known documents
			UpdateKnownDocs();

			MessageBox.Show(this, "Welcome; To index the default site, please first open and run the 'VB.NET Web Project' demo - otherwise the default web-site (http://localhost:49094/Zallavio_Search_ASP.NET_VB/WoWDemoWebSite/) will not be indexable.");

			// Makes the checkbox reflect the configuration's current logging setting.
			checkBox1.Checked = Configuration.Logging;

			//set the search agent license key appropriately
			Zallavio.SearchEngine.LicenseLevel license = new Zallavio.SearchEngine.LicenseLevel();

			// Lite gets the Lite placeholder key; any other license level gets the Pro one.
			if (license.Level == Zallavio.SearchEngine.LicenseType.Lite)
			{
				licenseTB.Text = "<insert Lite license key here>";
			}
			else
			{
				licenseTB.Text = "<insert Pro license key here>";
			}

		}

		/// <summary>
		/// Windows Forms needs a single-threaded apartment on the UI thread. Visual styles are
		/// enabled before the first window is created.
		/// </summary>
		[STAThread()]
		public static void Main()
		{
			Application.EnableVisualStyles();
			Application.Run(new Form1());
		}

		/// <summary>
		/// Signatures match ControlEnable and TextUpdate so workers can pass them to Invoke with an
		/// object array.
		/// </summary>
		public delegate void ControlEnabler(ref System.Windows.Forms.Control l, bool enabled);
		public delegate void TextUpdater(ref System.Windows.Forms.Control l, string text);

		/// <summary>
		/// Opens a new modeless import window on each click; OnClosing closes these before this
		/// window goes.
		/// </summary>
		private void launchDBBT_Click(object sender, System.EventArgs e)
		{
			DB_Import_Form dbImport = new DB_Import_Form();
			dbImport.Show();
		}
	}

}
