/*
 * Lists every directory that holds an indexed document as links for the admin frame set. Page_Load
 * reads all indexed documents and indexable source records through DataAccess, turns each document
 * URI into a directory string, and maps each directory to its scheme-and-host prefix in a
 * Hashtable. The directory list is sorted and reduced to distinct entries. It is then written into
 * PlaceHolder1, with a bold heading each time the prefix changes, and a heading for an indexable
 * source shows that source's location and query instead of the prefix.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Collections;
using Zallavio.SearchEngine;
using Zallavio.SearchEngine.Index.IndexableSources;
using Zallavio.SearchEngine.DataAccess;
using Zallavio.SearchEngine.DataAccess.IndexableSourceRecords;

namespace Zallavio.SearchEngine.Admin
{
	public class Directories : AdminWebPage
	{
		protected System.Web.UI.WebControls.PlaceHolder PlaceHolder1;
		protected System.Web.UI.WebControls.Label Label1;
        protected Label ErrLabel;

		/// <summary>
		/// Linear search of the source records; returns null when no record has the given ID.
		/// </summary>
		private IndexableSourceRecord FindRecordById(int sourceID, ArrayList sources) 
		{
			foreach (IndexableSourceRecord source in sources)
			{
				if (source.ID == sourceID) 
					return source;
			}
			return null;
		}
		
		private void Page_Load(object sender, System.EventArgs e)
		{

			Setup();
			
			string DocUrl;
            ArrayList directories = new ArrayList();
			Hashtable schemesAndDomainNames = new Hashtable();
			ArrayList dirs = new ArrayList();
			
			//Get all directories
			this.DataAccess.Open();    
			ArrayList documents = this.DataAccess.GetIndexedDocuments();
			ArrayList sources = this.DataAccess.GetIndexableSourceRecords();
			// Both lists are read within one open and close of DataAccess; everything after works
			// on the in-memory lists.
			this.DataAccess.Close();

			foreach(DocumentRecord rec in documents) 
			{
				// The last path segment decides the case: a segment containing a dot is taken as a
				// file, anything else as a folder.
				DocUrl = rec.Uri.Segments[rec.Uri.Segments.Length - 1];
				//if its a file:
				if(DocUrl.IndexOf('.') > -1) 
				{
					DocUrl = rec.Uri.AbsoluteUri;
					if(rec.Uri.Query.Length > 0) 
						DocUrl = DocUrl.Replace(rec.Uri.Query, ""); //tidy up querystrings
					
					DocUrl = DocUrl.Substring(0, DocUrl.LastIndexOf('/')); 
					if(DocUrl.Length > 0) 
					{ 
						directories.Add(DocUrl); 
						// Only the first document seen for a directory sets its prefix; file URIs
						// get three slashes after the scheme, other schemes two.
						if (schemesAndDomainNames[DocUrl] == null) 
						{
							if (rec.Uri.Scheme == "file") 
								schemesAndDomainNames.Add(DocUrl, rec.Uri.Scheme + ":///" + rec.Uri.Host.ToString());
							else
								schemesAndDomainNames.Add(DocUrl, rec.Uri.Scheme + "://" + rec.Uri.Host.ToString());
						}
					}
				}
				else //for folders
				{
					if(rec.Uri.AbsoluteUri[rec.Uri.AbsoluteUri.Length - 1] == '/')
						DocUrl = rec.Uri.ToString().Substring(0, rec.Uri.ToString().Length - 1); 
					else
						DocUrl = rec.Uri.ToString();
					if(rec.Uri.Query.Length > 0) 
						DocUrl = DocUrl.Replace(rec.Uri.Query, ""); //tidy up querystrings
                    directories.Add(DocUrl);
					if (schemesAndDomainNames[DocUrl] == null) 
					{
						if (rec.Uri.Scheme == "file") 
							schemesAndDomainNames.Add(DocUrl, rec.Uri.Scheme + ":///" + rec.Uri.Host.ToString());
						else
							schemesAndDomainNames.Add(DocUrl, rec.Uri.Scheme + "://" + rec.Uri.Host.ToString());
					}
				}
			}

			if(directories.Count > 0) 
			{
                //sort array
                directories.Sort();

				//find distinct directories

				int j = 0;
				// Sorting puts equal strings next to each other, so each entry is compared only
				// with the last one kept; the comparison ignores case and keeps the first spelling
				// met.
				dirs.Add(directories[0]);

                for (int i = 1; i < directories.Count; ++i)
                {
                    if (directories[i].ToString().ToUpper() != dirs[j].ToString().ToUpper())
                    {
                        dirs.Add(directories[i]);
                        ++j;
                    }
                }
			}

			// Holds the prefix of the last heading written, so a new heading appears only when the
			// prefix differs from the previous directory's.
			string currentDomain="";
			
			for(int i=0;i<dirs.Count;i++) 
			{
				// Every kept directory string was added as a key above, so this lookup finds its
				// prefix.
				string scheme = schemesAndDomainNames[dirs[i]].ToString();
				if (scheme != currentDomain && !scheme.StartsWith("file://"))
				{ 
					string RealDomain = scheme;
                    
                    Uri startUri = new Uri(scheme);

                    // When the prefix is recognized as an indexable source URI, the heading shows
                    // the matching record's Location and Query instead of the prefix.
                    if (Zallavio.SearchEngine.Index.IndexableSources.IndexableSourceUri.UriIsIndexableSource(startUri))
                    {
                        IndexableSourceRecord irec = FindRecordById(Zallavio.SearchEngine.Index.IndexableSources.IndexableSourceUri.GetSourceID(startUri), sources);
                        RealDomain = irec.Location + " " + irec.Query;
                    }

					this.PlaceHolder1.Controls.Add(new LiteralControl("<br><b>" + HttpUtility.HtmlEncode(RealDomain) + "</b><br>"));

					currentDomain = scheme;
				}
				else if (scheme != currentDomain && scheme.StartsWith("file://"))
				{
                    this.PlaceHolder1.Controls.Add(new LiteralControl("<br><b>" + HttpUtility.HtmlEncode(scheme) + "</b><br>"));
					currentDomain = scheme;
				}

				string removeDomain = dirs[i].ToString().Substring(dirs[i].ToString().IndexOf(scheme) + scheme.Length);
				
				if(removeDomain.Length == 0) 
					removeDomain = "/";

				//Output to Screen 
                this.PlaceHolder1.Controls.Add(new LiteralControl("<a class=\"directories_list\" onmouseover=\"this.className='directories_list_over'\" onmouseout=\"this.className='directories_list'\" id=\"dir_" + HttpUtility.HtmlEncode(dirs[i].ToString()) + "\" href=\"ManageURIList.aspx?directory=" + HttpUtility.HtmlEncode(dirs[i].ToString()) + "\" target=\"right2\">" + HttpUtility.HtmlEncode(removeDomain) + "</a>\r\n"));
			}
		}

		/// <summary>
		/// Counts occurrences of target in one scan of text; an empty string gives 0.
		/// </summary>
		private int numberOfInstances(string text, char target)
		{
			int num=0;
			for(int i=0; i<text.Length; i++)
				if(text[i] == target)
					num++;
			
			return num;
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
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion
	}
}
