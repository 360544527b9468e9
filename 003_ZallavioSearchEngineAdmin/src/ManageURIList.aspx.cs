namespace Zallavio.SearchEngine.Admin
{
	using System;
	using System.Web;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	using System.Collections;
	using Zallavio.SearchEngine.DataAccess;

	/// <summary>
	/// Lists the indexed documents under the requested directory and saves per-document edits;
	/// category lists are cached in session so postbacks can rebuild each row's choices.
	/// </summary>
	public class ManageURIList : Zallavio.SearchEngine.Admin.AdminWebPage
	{

        protected Zallavio.SearchEngine.Admin.DocumentRow dataRow;			
        protected System.Web.UI.WebControls.DataList DocList;
        protected ArrayList locationNames;
		protected ArrayList contentNames;

		private ArrayList documents;
        protected System.Web.UI.WebControls.Label NoDocLabel;
		
		private void Page_Load(object sender, System.EventArgs e)
		{				
            Setup();
			string directory = "";
			// The directory is read from the request only on first load; on postback the session
			// copy set here is used by GetViewDocuments.
			if (!IsPostBack){
				try {                    
					directory = Request.Params["directory"];
					if (directory != null){
						Session["directory"] = directory;

                        this.DataAccess.Open();

						try {
							//get documents in directory
                            documents = GetViewDocuments();
                        
                            //store the locationCategories in the session so they can be accessed as items are created
							ArrayList locationCategories = this.DataAccess.GetLocationCategories();
							locationNames = new ArrayList();
							foreach (LocationCategoryRecord loc in locationCategories)
								locationNames.Add(loc.Name);
							// Both the records and their names are stored because postbacks restore
							// only the name lists before rows are recreated.
							Session["locationRecords"] = locationCategories;
							Session["locationNames"] = locationNames;

						
                            ArrayList contentCategories = this.DataAccess.GetContentCategories();
							contentNames = new ArrayList();
							foreach (ContentCategoryRecord cont in contentCategories)
								contentNames.Add(cont.Name);
							Session["contentNames"] = contentNames;
							Session["contentRecords"] = contentCategories;
						}
						finally {
							// Closed before DataBind, so binding must not need the data access
							// connection.
							dataAccess.Close();
						}

						DocList.GridLines = GridLines.Both;
						DocList.RepeatDirection = RepeatDirection.Vertical;
						DocList.RepeatLayout = RepeatLayout.Table;
						DocList.BorderStyle = BorderStyle.Solid;
						DocList.CellSpacing = 5;
						DocList.CellPadding = 5;
						DocList.DataSource = documents;
								
                        // Binding the whole page rather than only DocList also evaluates any other
                        // binding expressions on the page.
                        this.Page.DataBind();
					}
				}
				catch (Exception exc){
					string excm = exc.Message;
					throw exc;
				}
			}
			else {
				// Postbacks rely on the session values from the first load; if the session has
				// expired these come back null.
				ArrayList locationCategories = (ArrayList)Session["locationRecords"];
				locationNames = (ArrayList)Session["locationNames"];
				contentNames = (ArrayList)Session["contentNames"];
			}

			//setup javascript vars for list to send
			string scriptDir = directory == null ? "" : directory.Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("<", "\\x3C");
			// Reloading the left frame keeps it in step with the directory now shown; on postback
			// directory is empty here.
			this.Page.RegisterStartupScript("setDir","<script type='text/javascript'>currentDir=\""+scriptDir+"\";top.left.location.reload();</script>");
		}

		#region Web Form Designer generated code
		protected override void OnInit(EventArgs e)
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
			this.DocList.ItemCreated += new System.Web.UI.WebControls.DataListItemEventHandler(this.DocList_ItemCreated);
			this.Load += new System.EventHandler(this.Page_Load);

		}
		#endregion
		
		public void DocList_ItemCommand(object source, DataListCommandEventArgs e)
		{
			// Assumes every command comes from a Button; any other command source throws here.
			if (((Button)e.CommandSource).CommandName == "SaveContent"){
                                
				this.DataAccess.Open();
				try {
					ArrayList docsToSave = new ArrayList();
					ArrayList idsToRemove = new ArrayList();
                    // Reloaded from the data store so changes are compared against stored values, not
                    // against what the page showed.
                    ArrayList documentsForEdit = this.GetViewDocuments();

					//for each document in the user interface that should remained indexed, 
					//see if there were any changes so that dataaccess can be called to update changes.	
					foreach(DataListItem item in DocList.Items){
						if (((DocumentRow)item.FindControl("dataRow")).isMarkedForDeletion){
							idsToRemove.Add(((DocumentRow)item.FindControl("dataRow")).DocRec.Uri);		
						}
						else {
							DocumentRecord firstNonMatchingDoc = null;
						
							DocumentRecord ctrlDocRec = ((DocumentRow)item.FindControl("dataRow")).DocRec;
							// Every stored record with the same absolute URI is compared; the last
							// differing one wins when duplicates exist.
							foreach (DocumentRecord doc in documentsForEdit){
								if (ctrlDocRec.Uri.AbsoluteUri == doc.Uri.AbsoluteUri){
									if (ctrlDocRec.DontIndex != doc.DontIndex ||
										ctrlDocRec.LocationCategory.Name != doc.LocationCategory.Name ||
										!AllContentsMatching(ctrlDocRec,doc)){			//let last doc updated override any duplicates
	
										firstNonMatchingDoc = doc;
									}
								}
							}
							if (firstNonMatchingDoc != null){ //must update
								firstNonMatchingDoc.LocationCategory = ctrlDocRec.LocationCategory;
								firstNonMatchingDoc.DontIndex = ctrlDocRec.DontIndex;
								// Cleared before copying so categories removed in the row do not
								// survive on the record.
								firstNonMatchingDoc.ContentCategories.Clear(); //in case last doc didn't match, want no leftovers
								firstNonMatchingDoc.ContentCategories.AddRange(ctrlDocRec.ContentCategories);
								docsToSave.Add(firstNonMatchingDoc);
							}
						
						}
					}
					// Taken before removals shrink the list; if every shown document was removed the
					// empty-list label is set.
					int curCount = documentsForEdit.Count;
					foreach (Uri id in idsToRemove){
						dataAccess.RemoveDocument(id);
						// Only the first record with that URI is dropped from the rebound list,
						// although RemoveDocument is called per marked row.
						for (int i = 0; i < documentsForEdit.Count; i++){
							if (id.AbsoluteUri == ((DocumentRecord)documentsForEdit[i]).Uri.AbsoluteUri){
								documentsForEdit.RemoveAt(i);
								break;
							}
						}
						 
					}
					if (idsToRemove.Count == curCount)
						NoDocLabel.Text = "No documents";

					// Updates run after removals, so a record both updated and removed is written
					// last.
					foreach (DocumentRecord doc in docsToSave){
						dataAccess.UpdateDocument(doc);
					}

					//rebind to the items that are left in the list.
					DocList.DataSource = documentsForEdit;
					DocList.DataBind();			
				}
				finally {
					this.DataAccess.Close();
				}

				//refresh the left frame
				this.Page.RegisterStartupScript("refresh","<script type='text/javascript'>top.left.location.reload();</script>");
			}
		}
	
		/// <summary>
		/// Names must be assigned at creation, before binding, so each row can fill its category
		/// lists; header and footer items have no dataRow.
		/// </summary>
		private void DocList_ItemCreated(object sender, System.Web.UI.WebControls.DataListItemEventArgs e)
		{
			if (e.Item.ItemType == ListItemType.Item || 
				e.Item.ItemType == ListItemType.AlternatingItem){
				//pass in the session containing all the locationCategories before binding
				((DocumentRow)e.Item.FindControl("dataRow")).LocationNames = locationNames;
				((DocumentRow)e.Item.FindControl("dataRow")).ContentNames = contentNames;
			}
		}
		
		/// <summary>
		/// Order-insensitive comparison by name with equal counts; duplicate names in one list can
		/// make differing lists count as matching.
		/// </summary>
		private bool AllContentsMatching(DocumentRecord doc, DocumentRecord item){
			if (doc.ContentCategories.Count == item.ContentCategories.Count){
				bool matches = true;
				foreach(ContentCategoryRecord cont in doc.ContentCategories){
					bool isMatch = false;
					foreach (ContentCategoryRecord itemContent in item.ContentCategories){
						if (cont.Name == itemContent.Name) isMatch = true;
					}		
					matches = isMatch ? matches : false;					
				}
				return matches;
			}
			else 
				return false;
		}


		//If the session directory is the ultimate parent of a given document, add it to 
		//the documents arraylist for display in view documents.  If the session directory is a Uri with a filescheme)
		//we know there's a : at the end that we have to replace with a /.
		private ArrayList GetViewDocuments(){
            ArrayList allDocs;
			ArrayList docsInDir = new ArrayList();
			try{
				
				string sessionDir = (string)Session["directory"];
			
				allDocs = this.DataAccess.GetIndexedDocuments();
				
				//take care of file uris scheme and :
				if (sessionDir.StartsWith("file://") && sessionDir.EndsWith(":"))
					sessionDir += "/";

				System.Uri SessionUri = new Uri(sessionDir); 

				string SessionScheme = SessionUri.Scheme;
				foreach (DocumentRecord doc in allDocs) {
				
					bool parenthoodMatches = false;
					bool directoryParenthoodMatches = false;
					Uri uri = doc.Uri;
					string uriScheme = uri.Scheme;
					string SessionPath = SessionUri.PathAndQuery.ToString().ToUpper();
					string UrlPath = uri.PathAndQuery.ToString().ToUpper();
					string[] segments = doc.Uri.Segments;//removes schemename:// , hostname, ?'s
					string[] SessionUriSegs = new Uri(sessionDir).Segments;//removes schemename:// , hostname, ?'s

					//for web sites
					//The host part of the uri must match the requested directory OR should have same domain (www).
					if (SessionScheme == uriScheme && SessionScheme != "file"){
						if (uri.Host.ToString().ToUpper() == SessionUri.Host.ToString().ToUpper()){
							parenthoodMatches = true;
						}

						//should also return true if if having had www. stripped from the host it matches.  Almost all as here were matching.
						if (uri.Host.ToString().Length > SessionUri.Host.ToString().Length){
							if (SessionUri.Host.ToString().ToUpper().Insert(0,"WWW.") == uri.Host.ToString().ToUpper()){
								parenthoodMatches = true;
							}
						}
					}
					else {
						//for files
						if (SessionScheme == "file" && uriScheme == "file"){
							parenthoodMatches = true;
						}
					}
					
					//only bother investigating docs which have matching host and scheme
					if (parenthoodMatches){
						
						//If an identical match on host and scheme, then make sure that there's no segments after 
						//that (that their are just 2 slashes). a href='http://www.test.com/docs/index.doc' 
						if (SessionPath == UrlPath){
							directoryParenthoodMatches = true;
						}
						else{  //or else we have : href='http://www.test.com/docs/ file1.html' OR href='http://www.test.com/docs/file1.html'
							// A document is direct content when it has the same number of segments
							// or exactly one more; deeper documents are excluded.
							if (SessionUriSegs.Length == segments.Length 
								|| SessionUriSegs.Length == segments.Length - 1){
								directoryParenthoodMatches = true; 
								for (int i=0;i<SessionUriSegs.Length;i++){		//loop up to second last segment for subdirectory doesn't match clause.
									//get upper for matching segmenst like crawler has or not has AAA
									directoryParenthoodMatches = directoryParenthoodMatches && (segments[i].ToUpper() == SessionUriSegs[i].ToUpper() 
										//this next seg matches the crawler removes the last / in the uri
										|| segments[i].ToUpper() == SessionUriSegs[i].ToUpper() + "/");
								}
								
								//if seglen + 1, we should confirm that doc is what we are looking for: has a . in the end.
								if (SessionUriSegs.Length == (segments.Length - 1))
									directoryParenthoodMatches = directoryParenthoodMatches ? segments[segments.Length - 1].IndexOf(".") > -1 : false;
							}
							else
								directoryParenthoodMatches = false;
						}		
					}
				
					if (parenthoodMatches && directoryParenthoodMatches)  
						docsInDir.Add(doc);
				
				}
			
			}catch (Exception exc){
				throw exc;
			}
			return docsInDir;
		}
		
	}
}
