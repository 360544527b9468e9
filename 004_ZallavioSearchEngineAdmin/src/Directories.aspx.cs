/*
 * Builds the directory pane of the admin site. It reads every indexed document and the indexable
 * source records from the index, reduces each document URI to the directory it lives in, and maps
 * that directory to its scheme-and-host base. The directories are then sorted and de-duplicated,
 * and written into PlaceHolder1 as one link each, with a bold heading whenever the base changes
 * from the previous directory. Each link opens ManageURIList.aspx for that directory in the right2
 * frame.
 */
using System;
using System.Collections;
using System.Configuration;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using Zallavio.SearchEngine.DataAccess.IndexableSourceRecords;
using Zallavio.SearchEngine.Documents;
using Zallavio.SearchEngine.Index;
using Zallavio.SearchEngine.Index.IndexableSources;
using Zallavio.SearchEngine.Utils;

namespace Zallavio.SearchEngine.Admin
{
	public class Directories : AdminWebPage
	{
		protected System.Web.UI.HtmlControls.HtmlForm Form1;
		protected System.Web.UI.WebControls.PlaceHolder PlaceHolder1;
		protected System.Web.UI.WebControls.Label Label1;
		protected System.Web.UI.WebControls.Label ErrLabel;
        
        /// <summary>
        /// Linear scan of the source records by ID; returns null when no record matches.
        /// </summary>
        private IndexableSourceRecord FindRecordById(int sourceID, ArrayList sources)
        {
            foreach (IndexableSourceRecord record in sources)
            {
                if (record.ID == sourceID)
                    return record;
            }
            return null;
        }

		protected void Page_Load(object sender, EventArgs e)
		{
            Setup();
            
		    string end;          //file name (if there is one), used to find directory
		    string str;	 //used to add directories onto base
                         //url

		    ArrayList docs= new ArrayList();
		    Hashtable baseUrlNames = new Hashtable(); //key = url,
							        //value = base
		    ArrayList dis = new ArrayList();

		    DocumentIndex disman = new DocumentIndex(this.Configuration);

            ArrayList indexedDocuments = disman.GetIndexedDocuments();
            ArrayList indexableSources = disman.GetIndexableSourceRecords();
            disman.Close();
            
            foreach(Document du in indexedDocuments)
		    {
                    // The last path segment decides the case: if it contains a dot it is taken as
                    // a file name and the directory is everything up to the last slash; otherwise
                    // the URI itself is the directory.
                    end = du.Uri.Segments[du.Uri.Segments.Length - 1];

			    if(end.IndexOf('.') > -1)
			    {
			        str = du.Uri.AbsoluteUri;

                    if (du.Uri.Query.Length > 0)
                        str = str.Replace(du.Uri.Query, "");
                    		
				    str = str.Substring(0, str.LastIndexOf('/'));
                    		
				    if(str.Length > 0)
				    {	
                        docs.Add( str );
					    // baseUrlNames maps each directory string to its base; the first document
					    // seen for a directory decides the base, and later ones are ignored.
					    if(baseUrlNames[str] == null)
                        {
                            if (du.Uri.Scheme == "file")
                                //there was "http://" in front of uri, causing problems, since it was
                                //getting converted to a different slash character somewhere along the line, 
                                //so use this cludge to fix. 
                                baseUrlNames.Add(str, du.Uri.Scheme + ":///" + du.Uri.Host.ToString());
                            else baseUrlNames.Add(str, du.Uri.Scheme + "://" + du.Uri.Host.ToString());
                        }
				    }
			    }
			    else
			    {
                    if (du.Uri.AbsoluteUri[du.Uri.AbsoluteUri.Length - 1] == '/')
                        str = du.Uri.ToString().Substring(0, du.Uri.ToString().Length - 1);
				    else str = du.Uri.ToString();
                    
                    if (du.Uri.Query.Length > 0)
                        str = str.Replace(du.Uri.Query, "");
					
					docs.Add(str);
					if(baseUrlNames[str] == null)
					{
                        if (du.Uri.Scheme == "file")
                            //there was "http://" in front of uri, causing problems, so use this cludge to fix. 
                            baseUrlNames.Add(str, du.Uri.Scheme + ":///" + du.Uri.Host.ToString());
                        else baseUrlNames.Add(str, du.Uri.Scheme + "://" + du.Uri.Host.ToString());
                    }
			    }

		    }

		    int i, jay;
		    //Remove duplicates
		    if(docs.Count > 0)
		    {
		        jay = 0;
		        docs.Sort();
		        dis.Add(docs[0]);
		        for(i = 1; i < docs.Count; i++)
		        {
			        if(docs[i].ToString().ToUpper() != dis[jay].ToString().ToUpper())
			        {
				        dis.Add(docs[i]);
				        jay++;
			        }
		        }
		    }

		    string curBu;
		    // curBuout holds the base of the last heading written, so consecutive directories with
		    // the same base share a single heading.
		    string curBuout = "";
		    //Write directories
		    for(i = 0; i < dis.Count; i++)
		    {
			    curBu = baseUrlNames[dis[i]].ToString();

                if (curBu != curBuout && !curBu.StartsWith("file://"))
                {
                    string uri = curBu;
                    // A non-file base is parsed as a URI to test whether it encodes an indexable
                    // source; if so, the heading shows that source's location and query instead of
                    // the raw base.
                    Uri searchUri = new Uri(curBu);
                    if (IndexableSourceUri.UriIsIndexableSource(searchUri))
                    {
                        IndexableSourceRecord record = FindRecordById(IndexableSourceUri.GetSourceID(searchUri), indexableSources);
                        uri = record.Location + " " + record.Query;
                    }
                    PlaceHolder1.Controls.Add(new LiteralControl("<br><b>" + HttpUtility.HtmlEncode(uri) + "</b><br>"));
                    curBuout = curBu;
                }
                else if (curBu != curBuout && curBu.StartsWith("file://"))
                {
                    string uri = curBu;
                    PlaceHolder1.Controls.Add(new LiteralControl("<br><b>" + HttpUtility.HtmlEncode(uri) + "</b><br>"));
                    curBuout = curBu;
                }

                string link = dis[i].ToString().Substring(dis[i].ToString().IndexOf(curBu) + curBu.Length);

                if (link.Length == 0) { link = "/"; }

                // Every inserted value is HTML-encoded; the full directory string serves both as
                // the element id suffix and as the directory query parameter.
                PlaceHolder1.Controls.Add(new LiteralControl 
				("<a class=\"directories_list\" onmouseover=\"this.className="
                + "'directories_list_over'\" onmouseout=\"this.className='"
                + "directories_list'\" id=\"dir_" + HttpUtility.HtmlEncode(dis[i].ToString()) + "\" "
                + "href=\"ManageURIList.aspx?directory=" + HttpUtility.HtmlEncode(dis[i].ToString())
                + "\" target=\"right2\">" + HttpUtility.HtmlEncode(link) + "</a>\r\n"));
		    }
            
		}

		/// <summary>
		/// Counts how many characters in text equal target by scanning every character; an empty
		/// string gives 0.
		/// </summary>
		private int numberOfInstances(string text, char target)
		{
			int num = 0;
			for(int i = 0; i<text.Length; i++)
			{
				if(text[i] == target)
					num ++;
			}
			return num;
		}

        protected override void OnInit(EventArgs e)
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
	}
}
