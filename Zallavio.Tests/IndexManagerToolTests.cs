/*
 * Drives the Locations tab as a user would and checks both the grid and the stored IndexModel.
 * Each test calls UnderXvfb: in the test process that relaunches the same runner on just this
 * method under a virtual display, and in the child it builds a Tool and runs the test body on it.
 * Tool crawls four pages into a temp index, opens the tab in a window and finds the location grid,
 * document list and location picker by walking its controls. A 50 ms timer answers every modal
 * dialog, so button clicks that open a message box return. Tests act through Add, Edit,
 * SelectDocuments and Click, each of which pumps messages, and then read back rows, stored
 * locations and each document's location.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows.Forms;
using Zallavio.SearchEngine;
using Zallavio.SearchEngine.DataAccess;
using Zallavio.SearchEngine.Index;
using Zallavio.SearchEngine.Web.Design.IMT2;
using Zallavio.SearchEngine.Web.Design.IMT2.AttributeEditor;
using Zallavio.SearchEngine.Web.Design.IMT2.Content;
using Zallavio.SearchEngine.Web.Design.IMT2.Content.Locations2;
using Xunit;

namespace Zallavio.Tests
{
    /// <summary>
    /// The Index Manager Tool's Locations tab, in a window over an IndexModel on a crawled index.
    /// Each test runs again in a child test run under xvfb-run, so this process opens no display.
    /// The server runs with -noreset: a reset after an early short connection ends refused the
    /// window's connection now and then. Mono now and then hangs unloading the child's test domain
    /// after the child has reported; timeout ends it then (exit code 137), and its report decides.
    /// </summary>
    public class IndexManagerToolTests
    {
        /// <summary>
        /// Carries the test name into the child; the child runs the body only when the value equals
        /// its own method name.
        /// </summary>
        const string ChildVariable = "ZALLAVIO_IMT_TEST";

        /// <summary>
        /// CallerMemberName gives the calling test's method name, which is also what the child's
        /// -method filter selects.
        /// </summary>
        static void UnderXvfb(Action<Tool> test, [CallerMemberName] string name = null)
        {
            if (Environment.GetEnvironmentVariable(ChildVariable) == name)
            {
                // The Tool is disposed even when the test body throws, so its window, server and
                // folder are released.
                using (var tool = new Tool())
                    test(tool);
                return;
            }
            // xvfb-run -a picks a free display number. timeout -s KILL 60 kills the child after 60
            // s, which gives exit code 128 + 9 = 137.
            var start = new ProcessStartInfo("xvfb-run", "-a -s \"-screen 0 1280x1024x24 -noreset\" timeout -s KILL 60 mono \"" + Environment.GetCommandLineArgs()[0] + "\" \""
                + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Zallavio.Tests.dll") + "\" -method " + typeof(IndexManagerToolTests).FullName + "." + name + " -noshadow -nologo")
            { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
            start.EnvironmentVariables[ChildVariable] = name;
            using (Process child = Process.Start(start))
            {
                // Error output is read asynchronously while standard output is read to its end, so
                // neither pipe can fill and block the child.
                var error = child.StandardError.ReadToEndAsync();
                string output = child.StandardOutput.ReadToEnd();
                child.WaitForExit();
                Assert.True(child.ExitCode == 0 || child.ExitCode == 137, output + error.Result);
                // The child's report has to show exactly one test run and nothing failed, errored
                // or skipped, which holds even when the exit code is 137.
                Assert.Contains("Total: 1, Errors: 0, Failed: 0, Skipped: 0", output);
            }
        }

        /// <summary>
        /// The tab shown in a window on an index of four crawled pages; message boxes are answered
        /// with Answer and their captions kept in Dialogs.
        /// </summary>
        sealed class Tool : IDisposable
        {
            readonly TestWebServer site = new TestWebServer();
            readonly string directory = Repo.NewTempDir();
            /// <summary>
            /// A WinForms timer ticks on the UI thread, including inside a message box's own modal
            /// loop, so it can close dialogs that a click opened.
            /// </summary>
            readonly System.Windows.Forms.Timer closer = new System.Windows.Forms.Timer { Interval = 50 };
            public readonly IndexModel Model;
            public readonly Form Window = new Form { ClientSize = new System.Drawing.Size(1152, 786) };
            public readonly Locations Tab = new Locations { Dock = DockStyle.Fill };
            public readonly DataGridView Grid;
            public readonly DocumentList Documents;
            public readonly AttributeAssignerControl Assigner;
            public readonly List<string> Dialogs = new List<string>();
            /// <summary>
            /// Set before a click to choose how the next dialogs are answered; OK unless a test
            /// changes it.
            /// </summary>
            public DialogResult Answer = DialogResult.OK;

            public Tool()
            {
                site.Pages["index.html"] = "<html><head><title>Home</title></head><body><a href=\"docs/a.html\">a</a> <a href=\"docs/b.html\">b</a> <a href=\"news/a.html\">n</a></body></html>";
                site.Pages["docs/a.html"] = "<html><head><title>Doc a</title></head><body>first</body></html>";
                site.Pages["docs/b.html"] = "<html><head><title>Doc b</title></head><body>second</body></html>";
                site.Pages["news/a.html"] = "<html><head><title>News a</title></head><body>news</body></html>";
                // A saved (direct) proxy keeps IndexModel from asking an outside site for one.
                var conf = new Configuration { IndexDirectory = directory, WebProxy = null };
                new ConfigurationManager(directory).SaveSettings(conf);
                var index = new DocumentIndex(conf);
                // The home page and the three pages it links.
                Assert.Equal(4, index.ImportWebsite(Url("index.html")).Count);
                // Closed before IndexModel opens the same directory.
                index.Close();

                Model = new IndexModel(directory);
                Tab.SetModel(Model);
                Window.Controls.Add(Tab);
                Window.Show();
                Tab.Activate();
                // Single throws unless the tab holds exactly one such control, so each lookup also
                // checks the tab's layout.
                Grid = All(Tab).OfType<DataGridView>().Single(c => !(c is DocumentList));
                Documents = All(Tab).OfType<DocumentList>().Single();
                Assigner = All(Tab).OfType<AttributeAssignerControl>().Single();
                closer.Tick += delegate
                {
                    // Copied to an array first because setting DialogResult closes the modal form,
                    // which changes OpenForms while it is being read.
                    foreach (Form dialog in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToArray())
                    {
                        Dialogs.Add(dialog.Text);
                        dialog.DialogResult = Answer;
                    }
                };
                closer.Start();
                Pump();
            }

            /// <summary>
            /// Every descendant control, depth first, each parent before its children.
            /// </summary>
            static IEnumerable<Control> All(Control parent) => parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All(c)));

            public string Url(string path) => site.Url(path);

            public TestWebServer Site => site;

            /// <summary>
            /// Pumps messages at least once, every 20 ms. With no condition that is one pass; with
            /// one it stops as soon as the condition holds or after 20 s, and the assert then
            /// checks it once more.
            /// </summary>
            public void Pump(Func<bool> until = null)
            {
                DateTime end = DateTime.Now.AddSeconds(20);
                do
                {
                    Application.DoEvents();
                    Thread.Sleep(20);
                } while (until != null && !until() && DateTime.Now < end);
                Assert.True(until == null || until(), "timed out");
            }

            /// <summary>
            /// Names in grid order; StoredLocations below is sorted instead, so the two can differ
            /// after a rename.
            /// </summary>
            public string[] LocationRows => Grid.Rows.Cast<DataGridViewRow>().Select(r => (string)r.Cells["Name"].Value).ToArray();

            /// <summary>
            /// Sorted with the default culture-aware comparer, so "default" comes before "Docs" (e
            /// before o, case aside), while an ordinal sort would put "Docs" first.
            /// </summary>
            public string[] StoredLocations => Model.GetLocationCategories().Select(l => l.Name).OrderBy(n => n).ToArray();

            /// <summary>
            /// Read from the model, not the grid, so it shows what was stored.
            /// </summary>
            public string LocationOf(string path) => Model.GetDocumentByUrl(Url(path)).LocationCategory.Name;

            public string[] ListedDocuments => Documents.Rows.Cast<DataGridViewRow>().Select(r => (string)r.Cells["URL"].Value).OrderBy(u => u).ToArray();

            /// <summary>
            /// Types the text into the cell of the row, as a user does, and commits it.
            /// </summary>
            public void Edit(int row, string column, string text)
            {
                Grid.CurrentCell = Grid.Rows[row].Cells[column];
                // BeginEdit(true) selects the cell's whole text, so the typed text replaces it;
                // EndEdit then commits it as Enter would.
                Grid.BeginEdit(true);
                Grid.EditingControl.Text = text;
                Grid.EndEdit();
                Pump();
            }

            public void SelectLocation(string name)
            {
                // Throws if no row or more than one row has the name.
                Grid.CurrentCell = Grid.Rows.Cast<DataGridViewRow>().Single(r => (string)r.Cells["Name"].Value == name).Cells["Name"];
                Pump();
            }

            public void SelectDocuments(params string[] paths)
            {
                // Leaves exactly the rows of the given pages selected; there is no pump
                // afterwards, so the next Click processes the change.
                Documents.ClearSelection();
                foreach (DataGridViewRow row in Documents.Rows)
                    row.Selected = paths.Select(Url).Contains((string)row.Cells["URL"].Value);
            }

            public void Click(string button)
            {
                // The item is looked up by Name across every tool strip in the tab, so names must
                // be unique over all of them.
                All(Tab).OfType<ToolStrip>().SelectMany(s => s.Items.Cast<ToolStripItem>()).Single(i => i.Name == button).PerformClick();
                Pump();
            }

            /// <summary>
            /// Adds a location with the Add button, typing its name and then its address.
            /// </summary>
            public void Add(string name, string address)
            {
                Click("addButton");
                // The Add button is expected to leave the grid editing the new row's name cell,
                // since EditingControl is used here without BeginEdit.
                int row = Grid.CurrentCell.RowIndex;
                Grid.EditingControl.Text = name;
                Grid.EndEdit();
                Pump();
                Edit(row, "Address", address);
                // Selecting the new row makes it the current location, so tests begin with it
                // shown and chosen in the picker.
                SelectLocation(name);
            }

            public void Dispose()
            {
                // Stopped first so no later tick answers dialogs during teardown.
                closer.Stop();
                Window.Close();
                Model.Close();
                site.Dispose();
                Directory.Delete(directory, true);
            }
        }

        [Fact]
        public void AddingALocationStoresItAndListsItsDocuments() => UnderXvfb(tool =>
        {
            // A fresh index has only the "default" location, holding all four pages.
            Assert.Equal(new[] { "default" }, tool.LocationRows);
            Assert.Equal(4, tool.ListedDocuments.Length);

            tool.Add("Docs", tool.Url("docs/"));

            Assert.Equal(new[] { "default", "Docs" }, tool.StoredLocations);
            Assert.Equal(tool.Url("docs/"), tool.Model.GetLocationCategory("Docs").Root);
            Assert.Equal(new[] { "default", "Docs" }, tool.LocationRows);
            // Adding a location assigns nothing to it, so its list is empty until an assign.
            Assert.Empty(tool.ListedDocuments);
            Assert.Equal("Docs", tool.Assigner.GetCurrentLocation().Name);
            Assert.Empty(tool.Dialogs);
        });

        [Fact]
        public void RenamingRefusesAnEmptyOrTakenName() => UnderXvfb(tool =>
        {
            tool.Add("Docs", "");
            tool.Add("News", "");
            // The row index stays valid across the renames, since a renamed row keeps its place in
            // the grid.
            int row = Array.IndexOf(tool.LocationRows, "Docs");

            tool.Edit(row, "Name", "Papers");
            Assert.Equal(new[] { "default", "News", "Papers" }, tool.StoredLocations);
            Assert.Empty(tool.Dialogs);

            // An empty name and a name already in use each bring one "Cancelling changes" box, and
            // the row keeps "Papers".
            tool.Edit(row, "Name", "");
            tool.Edit(row, "Name", "News");
            Assert.Equal(new[] { "Cancelling changes", "Cancelling changes" }, tool.Dialogs);
            Assert.Equal(new[] { "default", "News", "Papers" }, tool.StoredLocations);
            Assert.Equal("Papers", tool.LocationRows[row]);
        });

        [Fact]
        public void AssigningAndUnassigningMovesTheSelectedDocuments() => UnderXvfb(tool =>
        {
            tool.Add("Docs", "");
            tool.SelectLocation("default");
            tool.SelectDocuments("docs/a.html", "docs/b.html");
            // Uses the grid row index as the picker index, so the picker is expected to list
            // locations in grid order.
            tool.Assigner.comboBox1.ComboBox.SelectedIndex = Array.IndexOf(tool.LocationRows, "Docs");
            tool.Click("assignButton");

            Assert.Equal("Docs", tool.LocationOf("docs/a.html"));
            Assert.Equal("Docs", tool.LocationOf("docs/b.html"));
            Assert.Equal("default", tool.LocationOf("news/a.html"));
            // "default" is still the shown location, so the list keeps only the pages that were
            // not moved.
            Assert.Equal(new[] { tool.Url("index.html"), tool.Url("news/a.html") }, tool.ListedDocuments);

            tool.SelectLocation("Docs");
            Assert.Equal(new[] { tool.Url("docs/a.html"), tool.Url("docs/b.html") }, tool.ListedDocuments);
            tool.SelectDocuments("docs/a.html");
            tool.Click("unassignButton");

            Assert.Equal("default", tool.LocationOf("docs/a.html"));
            Assert.Equal("Docs", tool.LocationOf("docs/b.html"));
            // The unassigned page goes back to "default" and drops out of the Docs list.
            Assert.Equal(new[] { tool.Url("docs/b.html") }, tool.ListedDocuments);
        });

        [Fact]
        public void AutoAssignGivesDocumentsTheLocationOfTheirAddress() => UnderXvfb(tool =>
        {
            tool.Add("Docs", tool.Url("docs/"));
            // The second location's address is the site root, which also covers docs/; pages under
            // docs/ are expected to get "Docs" and all others "Site".
            tool.Add("Site", tool.Url(""));
            tool.Click("autoAssignButton");
            // Auto-assign ends with a box that has an empty caption, and the wait also holds until
            // the picker is enabled again.
            tool.Pump(() => tool.Dialogs.Contains("") && tool.Assigner.Enabled);

            Assert.Equal("Docs", tool.LocationOf("docs/a.html"));
            Assert.Equal("Docs", tool.LocationOf("docs/b.html"));
            Assert.Equal("Site", tool.LocationOf("news/a.html"));
            Assert.Equal("Site", tool.LocationOf("index.html"));
        });

        [Fact]
        public void AppliedSettingsHoldForTheNextImport() => UnderXvfb(tool =>
        {
            var unread = new List<Uri>();
            tool.Model.ReaderExceptionOccurred += (sender, e) => unread.Add(e.Uri);
            string directory = tool.Model.Configuration.IndexDirectory;
            // Turns on logging, which writes log.txt in the index folder.
            tool.Model.ApplyConfiguration(new Configuration { IndexDirectory = directory, WebProxy = null, Logging = true });
            tool.Site.Pages["docs/b.html"] = null;

            // No pump follows, so the event and the log line are expected by the time the call
            // returns.
            tool.Model.ReimportIndexableSources();

            // Only the removed page is reported; the other three are read without error.
            Assert.Equal(new[] { new Uri(tool.Url("docs/b.html")) }, unread);
            Assert.Contains("Cannot read " + tool.Url("docs/b.html"), File.ReadAllText(Path.Combine(directory, "log.txt")));
        });

        [Fact]
        public void DeletingALocationMovesItsDocumentsToTheDefault() => UnderXvfb(tool =>
        {
            tool.Add("Docs", tool.Url("docs/"));
            tool.Click("autoAssignButton");
            tool.Pump(() => tool.Dialogs.Contains("") && tool.Assigner.Enabled);
            tool.SelectLocation("Docs");

            // Cancelling the confirmation removes nothing and leaves the assignments in place.
            tool.Answer = DialogResult.Cancel;
            tool.Click("deleteButton");
            Assert.Equal(new[] { "default", "Docs" }, tool.StoredLocations);
            Assert.Equal("Docs", tool.LocationOf("docs/a.html"));

            tool.Answer = DialogResult.OK;
            tool.Click("deleteButton");
            // One empty caption from auto-assign, then one confirmation for each of the two delete
            // clicks.
            Assert.Equal(new[] { "", "Remove all assigned?", "Remove all assigned?" }, tool.Dialogs);
            Assert.Equal(new[] { "default" }, tool.StoredLocations);
            Assert.Equal(new[] { "default" }, tool.LocationRows);
            Assert.Equal("default", tool.LocationOf("docs/a.html"));
            Assert.Equal("default", tool.LocationOf("docs/b.html"));
        });
    }
}
