using System;
using System.Windows.Forms;
using Zallavio.SearchEngine.Web.Design.IMT2;
using Zallavio.SearchEngine.Web.Design.IMT2.Content.Locations2;

namespace IndexManagerTool
{
    /// <summary>
    /// Stands in for the tool's host (Visual Studio): opens the index directory given on the
    /// command line and shows its Locations tab in a window.
    /// </summary>
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            IndexModel model = new IndexModel(args[0]);
            Locations locations = new Locations { Dock = DockStyle.Fill };
            locations.SetModel(model);
            Form form = new Form { Text = "Index Manager Tool - Locations - " + args[0], ClientSize = new System.Drawing.Size(1152, 786) };
            form.Controls.Add(locations);
            form.Shown += delegate { locations.Activate(); };
            form.FormClosing += delegate(object sender, FormClosingEventArgs e)
            {
                bool cancel = false;
                locations.Deactivate(ref cancel);
                e.Cancel = cancel;
            };
            Application.Run(form);
            model.Close();
        }
    }
}
