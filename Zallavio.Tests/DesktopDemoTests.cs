/*
 * Drives the desktop demo's Windows Forms windows on a virtual X display, against the same local
 * test site the core tests use. XvfbDisplay, a class fixture, starts one Xvfb server and points
 * DISPLAY at it for the whole test class. Each test builds a DesktopDemo, which makes a temporary
 * folder, can first fill its index by a crawl, moves the process's command line and working folder
 * into the demo's bin folder, and runs the main window on its own STA thread. Tests reach the
 * forms' private control fields by reflection and marshal every read, write and click onto the UI
 * thread. Disposing the demo closes all forms, restores the command line and working folder, and
 * deletes the folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using Zallavio.SearchEngine;
using Zallavio.SearchEngine.Index;
using Xunit;
using MainForm = Programmatic_VB.NET.Programmatic_VB.Form1;
using ImportForm = Programmatic_VB.NET.DB_Import_Form;

namespace Zallavio.Tests
{
    /// <summary>An Xvfb server on a free display, made the display of this process.</summary>
    public sealed class XvfbDisplay : IDisposable
    {
        /// <summary>
        /// With -displayfd 1 Xvfb picks a free display itself and writes its number to standard
        /// output, which the constructor reads.
        /// </summary>
        readonly Process xvfb = Process.Start(new ProcessStartInfo("Xvfb", "-displayfd 1 -screen 0 1024x768x24 -nolisten tcp")
        {
            UseShellExecute = false,
            RedirectStandardOutput = true,
            RedirectStandardError = true
        });

        public XvfbDisplay()
        {
            // Standard error is drained with an empty handler so the server never blocks on a full
            // pipe.
            xvfb.ErrorDataReceived += (s, e) => { };
            xvfb.BeginErrorReadLine();
            // ReadLine blocks until Xvfb reports its display, so DISPLAY is set before any form is
            // created; a reply of 99 gives ':99'.
            Environment.SetEnvironmentVariable("DISPLAY", ":" + xvfb.StandardOutput.ReadLine().Trim());
        }

        public void Dispose()
        {
            // Waiting for exit makes sure the server is gone when the fixture's disposal returns.
            xvfb.Kill();
            xvfb.WaitForExit();
        }
    }

    /// <summary>
    /// The desktop demo (001) as started from &lt;Folder&gt;/bin: while it runs, the command line
    /// and the working folder of this process point there, so both windows use the index in
    /// &lt;Folder&gt;/IndexDirectory, filled first by a crawl of the given site if any. The main
    /// window (the one the exe starts, or its copy in src/Form1) runs on its own UI thread.
    /// </summary>
    sealed class DesktopDemo : IDisposable
    {
        /// <summary>
        /// Resolved in the running Mono process itself, so this class can only run under Mono; it
        /// replaces what Environment.GetCommandLineArgs returns.
        /// </summary>
        [DllImport("__Internal")]
        static extern int mono_runtime_set_main_args(int argc, string[] argv);

        /// <summary>
        /// The process's own arguments and working folder, captured at construction so Dispose can
        /// put them back.
        /// </summary>
        readonly string[] args = Environment.GetCommandLineArgs();
        readonly string workingFolder = Environment.CurrentDirectory;
        readonly Thread ui;
        public readonly string Folder = Repo.NewTempDir();
        public readonly Form Main;

        public DesktopDemo(string crawl = null, string binFolder = "bin", Type mainForm = null)
        {
            // The crawl fills the index and closes it before the window opens, so the window
            // starts with those documents.
            if (crawl != null)
            {
                var index = new DocumentIndex(Index);
                index.ImportWebsite(crawl);
                index.Close();
            }
            string bin = Directory.CreateDirectory(Path.Combine(Folder, binFolder)).FullName;
            // argv[0] becomes <bin>/Programmatic_VB.NET.exe and the working folder moves to bin,
            // both before the window is created.
            mono_runtime_set_main_args(1, new[] { Path.Combine(bin, "Programmatic_VB.NET.exe") });
            Environment.CurrentDirectory = bin;
            var shown = new ManualResetEvent(false);
            Form main = null;
            // The form is created and run on the same thread, since a form belongs to the thread
            // that creates it; as a background thread it cannot keep the test process alive.
            ui = new Thread(() =>
            {
                main = (Form)Activator.CreateInstance(mainForm ?? typeof(MainForm));
                main.Shown += (s, e) => shown.Set();
                Application.Run(main);
            }) { IsBackground = true };
            ui.SetApartmentState(ApartmentState.STA);
            ui.Start();
            // Only the src/Form1 copy opens a welcome message box, and it is dismissed here before
            // waiting for the window.
            if (mainForm == typeof(Programmatic_VB.NET.Form1))
                CloseMessageBox(); // its welcome
            // main is read only after the signal, by which time the UI thread has assigned it.
            Assert.True(shown.WaitOne(30000), "the main window did not open");
            Main = main;
        }

        /// <summary>
        /// Built anew on every read; points at the same folder the crawl above writes to.
        /// </summary>
        public Configuration Index => new Configuration { IndexDirectory = Path.Combine(Folder, "IndexDirectory") };

        /// <summary>The control field of that name, or else of that name with a leading underscore.</summary>
        public static T Field<T>(object form, string name) =>
            (T)(form.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic) ?? form.GetType().GetField("_" + name, BindingFlags.Instance | BindingFlags.NonPublic)).GetValue(form);

        /// <summary>
        /// These helpers run on the form's UI thread through Invoke and wait for it, since controls
        /// must not be touched from the test thread.
        /// </summary>
        public static string Text(Control form, string field) => (string)form.Invoke((Func<string>)(() => Field<Control>(form, field).Text));

        public static void SetText(Control form, string field, string text) => form.Invoke((Action)(() => Field<Control>(form, field).Text = text));

        public static void Click(Control form, string field) => form.Invoke((Action)(() => Field<Button>(form, field).PerformClick()));

        /// <summary>
        /// Polls every 50 ms and fails the test once 30 seconds pass without done returning true.
        /// </summary>
        public static void WaitFor(Func<bool> done, string what)
        {
            DateTime end = DateTime.Now.AddSeconds(30);
            while (!done())
            {
                Assert.True(DateTime.Now < end, "timed out waiting for " + what);
                Thread.Sleep(50);
            }
        }

        static Form[] OpenForms()
        {
            // Application.OpenForms can change while another thread opens or closes a form, which
            // makes the enumeration throw InvalidOperationException; the loop simply tries again.
            while (true)
            {
                try { return Application.OpenForms.Cast<Form>().ToArray(); }
                catch (InvalidOperationException) { }
            }
        }

        public static T OpenForm<T>() where T : Form => (T)OpenForm(typeof(T));

        public static Form OpenForm(Type type)
        {
            Form form = null;
            // Takes the first open form of the given type or a type derived from it.
            WaitFor(() => (form = OpenForms().FirstOrDefault(type.IsInstanceOfType)) != null, type.Name);
            return form;
        }

        /// <summary>Waits for a message box, closes it and returns its text.</summary>
        public static string CloseMessageBox()
        {
            Form box = null;
            // Message boxes are matched by their runtime type name, and only while visible, so a
            // box already closing is not picked again.
            WaitFor(() => (box = OpenForms().FirstOrDefault(f => f.GetType().Name == "MessageBoxForm" && f.Visible)) != null, "a message box");
            // BeginInvoke lets the test thread poll for the box to disappear instead of blocking
            // on its thread; the text is read from its private field afterwards.
            box.BeginInvoke((Action)box.Close);
            WaitFor(() => !box.Visible, "the message box to close");
            return Field<string>(box, "msgbox_text");
        }

        public void Dispose()
        {
            Thread.Sleep(200); // the main window's progress threads write to it up to 100 ms after the work ends
            // The most recently opened forms close first, so dialogs and message boxes go before
            // the main window, whose closing ends Application.Run and the UI thread.
            foreach (Form form in Enumerable.Reverse(OpenForms()))
                form.Invoke((Action)form.Close);
            ui.Join(30000);
            // The command line and working folder are restored before the folder is deleted, since
            // the working folder lies inside it.
            mono_runtime_set_main_args(args.Length, args);
            Environment.CurrentDirectory = workingFolder;
            Directory.Delete(Folder, true);
        }
    }

    public class DesktopDemoTests : IClassFixture<XvfbDisplay>
    {
        [Fact]
        public void CrawlListsTheSitesPages()
        {
            using (var site = CoreIndexTests.Site())
            using (var demo = new DesktopDemo())
            {
                // A fresh, empty index shows this placeholder instead of a list.
                Assert.Equal("No documents in index", DesktopDemo.Text(demo.Main, "_knownDocsTB"));
                DesktopDemo.SetText(demo.Main, "_crawlURLTB", site.Url("site/index.html"));
                DesktopDemo.Click(demo.Main, "_crawlBT");
                Assert.Equal("Crawl ended", DesktopDemo.CloseMessageBox());
                DesktopDemo.WaitFor(() => DesktopDemo.Text(demo.Main, "_knownDocsTB").Contains("tulips"), "the documents");

                string[] listed = DesktopDemo.Text(demo.Main, "_knownDocsTB").Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
                // The list is split on CRLF and sorted, so the order in the box does not matter;
                // all four pages of the site must be there.
                Assert.Equal(new[] { "index.html", "notes.txt", "roses.html", "tulips.html" }.Select(p => site.Url("site/" + p)), listed.OrderBy(u => u));
            }
        }

        [Fact]
        public void OptimizeThenSearchFindsTheOnePageWithTheWord()
        {
            using (var site = CoreIndexTests.Site())
            using (var demo = new DesktopDemo(site.Url("site/index.html")))
            {
                DesktopDemo.Click(demo.Main, "_indexBT");
                Assert.Equal("Optimize ended", DesktopDemo.CloseMessageBox());
                DesktopDemo.WaitFor(() => DesktopDemo.Text(demo.Main, "_OptimizeProgress") == "Finished", "the end of the build");

                DesktopDemo.SetText(demo.Main, "_queryTB", "the spring");
                DesktopDemo.Click(demo.Main, "_searchBT");
                // Only tulips.html holds 'spring', and each result line is followed by a blank
                // line.
                Assert.Equal(site.Url("site/tulips.html") + "\r\n\r\n", DesktopDemo.Text(demo.Main, "_resultsTB"));
                Assert.Equal("Ignored words: the", DesktopDemo.Text(demo.Main, "_Label5"));
            }
        }

        [Fact]
        public void DeleteEmptiesTheIndex()
        {
            using (var site = CoreIndexTests.Site())
            using (var demo = new DesktopDemo(site.Url("site/index.html")))
            {
                Assert.Contains("tulips", DesktopDemo.Text(demo.Main, "_knownDocsTB"));
                DesktopDemo.Click(demo.Main, "_deleteIndexBT");
                Assert.Equal("Index deleted", DesktopDemo.CloseMessageBox());
                DesktopDemo.WaitFor(() => DesktopDemo.Text(demo.Main, "_knownDocsTB") == "No documents in index", "the empty list");

                // A separate DocumentIndex over the same folder confirms the deletion on disk, not
                // only in the window.
                var index = new DocumentIndex(demo.Index);
                Assert.Empty(index.GetIndexedDocuments());
                index.Close();
            }
        }

        /// <summary>
        /// Each theory over MainWindows runs once with the exe's main window and once with its copy
        /// in src/Form1.
        /// </summary>
        public static readonly object[][] MainWindows = { new object[] { typeof(MainForm) }, new object[] { typeof(Programmatic_VB.NET.Form1) } };

        [Theory]
        [MemberData(nameof(MainWindows))]
        public void WhileACrawlRunsOptimizeAndClosingWaitForIt(Type mainForm)
        {
            using (var site = CoreIndexTests.Site())
            using (var demo = new DesktopDemo(mainForm: mainForm))
            {
                // With Open reset the test site holds back its responses, so the crawl stays in
                // progress until Open is set below.
                site.Open.Reset();
                DesktopDemo.SetText(demo.Main, "_crawlURLTB", site.Url("site/index.html"));
                DesktopDemo.Click(demo.Main, "_crawlBT");
                DesktopDemo.WaitFor(() => site.Requested.Count > 0, "the crawl");
                // Optimize and closing are both asked for while the crawl is held; the window must
                // still be alive afterwards.
                DesktopDemo.Click(demo.Main, "_indexBT");
                demo.Main.Invoke((Action)demo.Main.Close);
                Assert.False(demo.Main.IsDisposed);

                site.Open.Set();
                Assert.Equal("Crawl ended", DesktopDemo.CloseMessageBox());
                DesktopDemo.WaitFor(() => DesktopDemo.Text(demo.Main, "_knownDocsTB").Contains("tulips"), "the documents");
                // Once the crawl has ended the build button is enabled again.
                Assert.True(DesktopDemo.Field<Button>(demo.Main, "_indexBT").Enabled);
            }
        }

        [Theory]
        [MemberData(nameof(MainWindows))]
        public void DeleteReportsALockedIndex(Type mainForm)
        {
            using (var demo = new DesktopDemo(mainForm: mainForm))
            {
                File.WriteAllText(Path.Combine(demo.Index.IndexDirectory, "write.lock"), ""); // as another program's open index leaves it
                DesktopDemo.Click(demo.Main, "_deleteIndexBT");
                // The lock file makes the delete fail with an error box, and the button caption
                // returns to 'Delete' afterwards.
                Assert.StartsWith("An error occurred: The index in ", DesktopDemo.CloseMessageBox());
                Assert.Equal("Delete", DesktopDemo.Text(demo.Main, "_deleteIndexBT"));
                Assert.StartsWith("An error occurred: The index in ", DesktopDemo.CloseMessageBox()); // the list's refresh
            }
        }

        /// <summary>The dialog that the main window opens, and its two copies (the C# one looks two folders up for the index).</summary>
        public static readonly object[][] ImportDialogs =
        {
            new object[] { typeof(ImportForm), "bin" },
            new object[] { typeof(Programmatic_VB.NET.Programmatic_VB.DB_Import_Form), "bin" },
            new object[] { typeof(Programmatic_CSharp.DB_Import_Form), "bin/Debug" }
        };

        /// <summary>
        /// The main window's own dialog is opened through its button; the two copies are created
        /// and shown on the main window's UI thread, so all three run there.
        /// </summary>
        static Form OpenImportDialog(DesktopDemo demo, Type type)
        {
            if (type == typeof(ImportForm))
                DesktopDemo.Click(demo.Main, "_launchDBBT");
            else
                demo.Main.Invoke((Action)(() => ((Form)Activator.CreateInstance(type)).Show()));
            return DesktopDemo.OpenForm(type);
        }

        [Theory]
        [MemberData(nameof(ImportDialogs))]
        public void TheImportDialogImportsAnXmlSourceTwice(Type type, string binFolder)
        {
            using (var demo = new DesktopDemo(binFolder: binFolder))
            {
                string xml = Path.Combine(demo.Folder, "plants.xml");
                // Two records whose unique Code values are r1 and t1.
                File.WriteAllText(xml, "<Plants><Plant><Name>Rose</Name><Code>r1</Code></Plant><Plant><Name>Tulip</Name><Code>t1</Code></Plant></Plants>");
                var dialog = OpenImportDialog(demo, type);
                dialog.Invoke((Action)(() => DesktopDemo.Field<ComboBox>(dialog, "typeList").SelectedItem = "XML"));
                DesktopDemo.SetText(dialog, "locationTB", xml);
                DesktopDemo.SetText(dialog, "queryTB", "Plant");
                DesktopDemo.SetText(dialog, "uniqueFieldTB", "Code");
                // Importing the same source twice still leaves exactly two documents, as checked
                // after the loop, because documents are keyed by the unique field.
                for (int i = 0; i < 2; i++)
                {
                    DesktopDemo.Click(dialog, "importBT");
                    // The button caption returning to 'Import' marks the end of an import.
                    DesktopDemo.WaitFor(() => DesktopDemo.Text(dialog, "importBT") == "Import", "the end of the import");
                    Assert.Equal("Number of imported records: 2", DesktopDemo.Text(dialog, "recordsImportedLabel"));
                }
                Thread.Sleep(1100); // the dialog's progress threads look once a second whether the import ended
                DesktopDemo.Click(dialog, "closeBT");

                var index = new DocumentIndex(demo.Index);
                // Each record becomes a document at recordViewer.aspx with its key value and the
                // key field's name in the query string.
                Assert.Equal(new[] { "http://localhost/recordViewer.aspx?key=r1&keyField=Code", "http://localhost/recordViewer.aspx?key=t1&keyField=Code" },
                    index.GetIndexedDocuments().Cast<SearchEngine.Documents.Document>().Select(d => d.Uri.AbsoluteUri).OrderBy(u => u));
                index.Close();
            }
        }

        [Theory]
        [MemberData(nameof(ImportDialogs))]
        public void TheImportDialogStaysOpenWhileItImports(Type type, string binFolder)
        {
            using (var site = CoreIndexTests.Site())
            using (var demo = new DesktopDemo(binFolder: binFolder))
            {
                // The site is held so the crawl import is still running when the dialog, and for
                // the main window's dialog also the main window, are asked to close.
                site.Open.Reset();
                var dialog = OpenImportDialog(demo, type);
                dialog.Invoke((Action)(() => DesktopDemo.Field<ComboBox>(dialog, "typeList").SelectedItem = "WebCrawl"));
                DesktopDemo.SetText(dialog, "locationTB", site.Url("site/index.html"));
                DesktopDemo.Click(dialog, "importBT");
                DesktopDemo.WaitFor(() => site.Requested.Count > 0, "the crawl");
                dialog.Invoke((Action)dialog.Close);
                if (type == typeof(ImportForm)) // the dialog that the main window opens keeps it open too
                    demo.Main.Invoke((Action)demo.Main.Close);
                Assert.False(dialog.IsDisposed);
                Assert.False(demo.Main.IsDisposed);

                site.Open.Set();
                DesktopDemo.WaitFor(() => DesktopDemo.Text(dialog, "importBT") == "Import", "the end of the import");
                // The crawl counts as four imported records, one per page of the site.
                Assert.Equal("Number of imported records: 4", DesktopDemo.Text(dialog, "recordsImportedLabel"));
                Thread.Sleep(1100); // the dialog's progress threads look once a second whether the import ended
            }
        }

        [Fact]
        public void AnAmpersandInTheUniqueFieldWarns()
        {
            using (var demo = new DesktopDemo())
            {
                DesktopDemo.Click(demo.Main, "_launchDBBT");
                var dialog = DesktopDemo.OpenForm<ImportForm>();
                // BeginInvoke rather than Invoke, because the warning box opens from the text
                // change on the UI thread and Invoke would wait until that box is closed.
                dialog.BeginInvoke((Action)(() => DesktopDemo.Field<TextBox>(dialog, "_uniqueFieldTB").Text = "col&4"));
                Assert.Equal("Unique Column mustn't contain '&' characters, please remove it.", DesktopDemo.CloseMessageBox());
            }
        }
    }
}
