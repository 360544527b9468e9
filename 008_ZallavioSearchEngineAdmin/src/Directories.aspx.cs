/*
 * Renders the directory tree as a list of links grouped under host headings. Page_Load reads every
 * indexed document and the indexable source records from a DocumentIndex, then closes it. It
 * reduces each document URI to a directory string and maps it to its scheme-plus-host prefix. It
 * then sorts and dedupes the directories and writes HTML-encoded headings and anchor links into
 * PlaceHolder1, each opening ManageURIList.aspx for that directory in the right2 frame.
 */
namespace Zallavio.SearchEngine.Admin {
	using System;
	using System.Web;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
    using Zallavio.SearchEngine.Index.IndexableSources;
    using Zallavio.SearchEngine.Index;
    using Zallavio.SearchEngine.DataAccess;
    using System.Collections;
    using Zallavio.SearchEngine.Documents;
    using Zallavio.SearchEngine.DataAccess.IndexableSourceRecords;
    using Zallavio.SearchEngine.Utils;
	/// <summary>
	/// Summary description for Directories.
	/// </summary>
	public class Directories : AdminWebPage
	{
		protected HtmlForm Form1;
		protected PlaceHolder PlaceHolder1;
		protected Label Label1;
		protected Label ErrLabel;

        /// <summary>
        /// Linear search of the source list by ID; returns null when no record has that ID.
        /// </summary>
        private IndexableSourceRecord FindRecordById(int sourceID, ArrayList sources)
        {
            foreach (IndexableSourceRecord rec in sources)
                if (rec.ID == sourceID)
                    return rec;
            return null;
        }

        protected void Page_Load(object sender, System.EventArgs e) {
            Setup();

			ArrayList URItemp = new ArrayList();
            Hashtable taken = new Hashtable();
			ArrayList URIlist = new ArrayList();
			string directory;
            DocumentIndex index = new DocumentIndex(Configuration);
            ArrayList rootURIdoc = index.GetIndexedDocuments();
            ArrayList sources= index.GetIndexableSourceRecords();
            // Both lists are read before the index is closed, so the rendering below works without
            // the index being open.
            index.Close();
            foreach (Zallavio.SearchEngine.Documents.Document doc in rootURIdoc)
            {
                string temp = doc.Uri.Segments[doc.Uri.Segments.Length - 1];
                // A last segment containing a dot is taken as a file name, so a directory segment
                // such as v1.2 is treated the same way.
                if (temp.IndexOf('.') > -1)
                {
                    //then it must be a file
                    directory = doc.Uri.AbsoluteUri;
                    if (doc.Uri.Query.Length > 0)
                        directory = directory.Replace(doc.Uri.Query, "");
                    directory = directory.Substring(0, directory.LastIndexOf('/'));
                    if (directory.Length > 0)
                    {
                        URItemp.Add(directory);
                        if (taken[directory] == null)
                            if (doc.Uri.Scheme == "file")
                                taken.Add(directory, doc.Uri.Scheme + ":///" + doc.Uri.Host.ToString());
                            else
                                taken.Add(directory, doc.Uri.Scheme + "://" + doc.Uri.Host.ToString());
                    }
                }
                else
                {
                    //an directory with no trailing slash
                    if (doc.Uri.AbsoluteUri[doc.Uri.AbsoluteUri.Length - 1] == '/')
                        directory = doc.Uri.ToString().Substring(0, doc.Uri.ToString().Length - 1);
                    else
                        directory = doc.Uri.ToString();

                    if (doc.Uri.Query.Length > 0)
                        directory = directory.Replace(doc.Uri.Query, "");
                    URItemp.Add(directory);
                    if (taken[directory] == null)
                        if (doc.Uri.Scheme == "file")
                            taken.Add(directory, doc.Uri.Scheme + ":///" + doc.Uri.Host.ToString());
                        else
                            taken.Add(directory, doc.Uri.Scheme + "://" + doc.Uri.Host.ToString());
                }
            }

            int lastCount = 0;
            if (URItemp.Count > 0)
            {
                URItemp.Sort();
                URIlist.Add(URItemp[0]);
                for (int i = 1; i < URItemp.Count; i++)
                {
                    if (URItemp[i].ToString().ToUpper() != URIlist[lastCount].ToString().ToUpper())
                    {
                        URIlist.Add(URItemp[i]);
                        lastCount++;
                    }
                }
                string dom;
                string prevDom = "";
                string end;
                // A heading is written only when the prefix changes from the previous entry.
                // Thanks to the sort, that normally happens once per host.
                for (int i = 0; i < URIlist.Count; i++)
                {
                    dom = taken[URIlist[i]].ToString();
                    if (dom != prevDom && !dom.StartsWith("file://"))
                    {
                        String text = dom;
                        Uri uri = new Uri(dom);
                        // For an indexable source URI, the heading shows the source record's
                        // location and query instead of the raw prefix.
                        if (IndexableSourceUri.UriIsIndexableSource(uri))
                        {
                            IndexableSourceRecord rec = FindRecordById(IndexableSourceUri.GetSourceID(uri), sources);
                            text = rec.Location + " " + rec.Query;
                        }
                        PlaceHolder1.Controls.Add(new LiteralControl("<br><b>" + HttpUtility.HtmlEncode(text) + "</b><br>"));
                        prevDom = dom;
                    }
                    else if (dom != prevDom && dom.StartsWith("file://"))
                    {
                        String text = dom;
                        PlaceHolder1.Controls.Add(new LiteralControl("<br><b>" + HttpUtility.HtmlEncode(text) + "</b><br>"));
                        prevDom = dom;
                    }
                    end = URIlist[i].ToString().Substring(URIlist[i].ToString().IndexOf(dom) + dom.Length);
                    if (end.Length == 0)
                        end = "/";
                    // The full directory is HTML-encoded into both the element id and the query
                    // string, and the link opens in the right2 frame.
                    PlaceHolder1.Controls.Add(new LiteralControl("<a class=\"directories_list\" onmouseover=\"this.className='directories_list_over'\" onmouseout=\"this.className='directories_list'\" id=\"dir_" + HttpUtility.HtmlEncode(URIlist[i].ToString()) + "\" href=\"ManageURIList.aspx?directory=" + HttpUtility.HtmlEncode(URIlist[i].ToString()) + "\" target=\"right2\">" + HttpUtility.HtmlEncode(end) + "</a>\r\n"));
                }
            }
        }

        private int numberOfInstances(string text, char target)
        {
            int retVal = 0;
            for (int i = 0; i < text.Length; i++)
            { 
                if(text[i] == target) 
                    retVal ++; 
            }
            
            return retVal;
        }

		#region Web Form Designer generated code
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    

		}
		#endregion
	}
}
