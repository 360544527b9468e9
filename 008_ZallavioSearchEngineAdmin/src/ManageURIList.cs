namespace Zallavio.SearchEngine.Admin{
	using System;
	using System.Collections;
	using System.ComponentModel;
	using System.Web;
	using System.Web.SessionState;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	using Zallavio.SearchEngine.DataAccess;
	using Zallavio.SearchEngine.Documents;
	using Zallavio.SearchEngine.Index;
	using Zallavio.SearchEngine.Utils;

	/// <summary>
	/// Summary description for ManageURIList.
	/// </summary>
	public class ManageURIList : AdminWebPage
	{
		protected System.Web.UI.HtmlControls.HtmlForm Form1;
		protected System.Web.UI.WebControls.DataList DocList;
		protected System.Web.UI.WebControls.Label NoDocLabel;
		protected System.Web.UI.WebControls.Label statusLB;
		
		ArrayList documents;
		ArrayList contentNames;
		ArrayList locationNames;
		ArrayList securityNames;

	
		protected void Page_Load(object sender, System.EventArgs e)
		{
			Setup();
			ArrayList ct, cont, sgrl;
			String dir = "";
			if (!IsPostBack){
				try
				{				
					// The directory query parameter selects which documents are listed; without it
					// the list stays empty.
					dir = Request.Params["directory"];	//invoked by ManageuriList_left when user clicks right mouse button over some directory				
					//dir determines the documents to be shown in datalist further
					if (dir!=null) //							dir might be = null very often										
					{
						// Stored in session because GetViewDocuments and Save read it from there
						// on later requests.
						Session["directory"]=dir;					
						//now we load information from database v2008		
						DataAccess.Open();
						//1.documents
						documents = GetViewDocuments();

						//2.get all location records and names used												
						//get Location Categories
						ct = DataAccess.GetLocationCategories();
						locationNames  = new ArrayList();						
						foreach (LocationCategoryRecord ctr in ct){
							locationNames.Add(ctr.Name);
						}
						// Records and name lists are cached in session so postbacks and
						// DocList_ItemCreated can fill the row editors without reopening the data
						// store.
						Session["locationRecords"]=ct;
						Session["locationNames"]=locationNames;		
						//3.get all security group records and names used				
						//get Security groups			
						sgrl = DataAccess.GetSecurityGroups();
						securityNames  = new ArrayList();
						foreach (SecurityGroupRecord sgr in sgrl){
							securityNames.Add(sgr.Name);
						}
						Session["securityRecords"]=sgrl;
						Session["securityNames"]=securityNames;
						//4.get all content records and names used	
						//get Content Categories
						cont = DataAccess.GetContentCategories();
						contentNames  = new ArrayList();						
						foreach (ContentCategoryRecord ctr in cont){
							contentNames.Add(ctr.Name);
						}
						Session["contentNames"]=contentNames;
						Session["contentRecords"]=cont;
				
						dataAccess.Close();
					
						// set datalist properties
						DocList.GridLines=GridLines.Both;
						DocList.RepeatDirection = RepeatDirection.Vertical;
						DocList.RepeatLayout = RepeatLayout.Table;						
						DocList.BorderStyle = BorderStyle.Solid;
						DocList.CellSpacing = 5;
						DocList.CellPadding = 5;

						//the first data bind : when ManageURIList_left choses some directory in left frame
						DocList.DataSource  = documents;
						Page.DataBind();
					}
				} 
				catch (Exception ex)
				{
					throw ex;
				}
			}else{
				// On postback the name lists must be restored before items are recreated,
				// otherwise DocumentRow editors get null lists.
				ct = (ArrayList)Session["locationRecords"];
				locationNames = (ArrayList)Session["locationNames"];
				contentNames = (ArrayList)Session["contentNames"];
				sgrl = (SecurityGroupRecordList)Session["securityRecords"];
				securityNames = (ArrayList)Session["securityNames"];
			}
			// The directory is JavaScript-string encoded before being placed in the script, then
			// the left frame is reloaded.
			ScriptRegisterWrapper.RegisterStartupScript(Page, "setDir","<script type='text/javascript'>currentDir=\""+HttpUtility.JavaScriptStringEncode(dir)+"\";top.left.location.reload();</script>");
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
			this.DocList.ItemCreated += new DataListItemEventHandler(DocList_ItemCreated);		
		}
		#endregion
		
		/// <summary>
		/// Compares each row with the indexed document by absolute URI, deletes rows marked for
		/// deletion and writes changed categories and security groups back to the index.
		/// </summary>
		public void Save(Object source , EventArgs e){
			Document instanceDoc=null;
			DocumentIndex dIndex =null;
			try{
				ArrayList urisToRemove = new ArrayList();
				ArrayList docsToDBUpdate = new ArrayList();
				ArrayList docs = GetViewDocuments();
				dIndex = new DocumentIndex(this.Configuration);
				//foreach dataGrid row which corresponds to a single doc
				foreach (DataListItem nextItem in DocList.Items){
					//check if this doc is marked for deletion, if so add it
					//to the list of uris to be removed, else look for possible 
					//modifications it has got and mark it for changes if so
					if(((DocumentRow)nextItem.FindControl("dataRow")).isMarkedForDeletion){
						urisToRemove.Add(((DocumentRow)nextItem.FindControl("dataRow")).DocRec.Uri);
					}else{
						instanceDoc = null;
						Document currentDoc = ((DocumentRow)nextItem.FindControl("dataRow")).DocRec;
						//search for the document in the database, compare it with "currentDoc" and
						//if something has changed, mark it to be updated in the database
						foreach(Document nextDocument in docs){
							//compare Uris
							if (currentDoc.Uri.AbsoluteUri == nextDocument.Uri.AbsoluteUri){
								// Any difference in don't-index flag, location, content categories
								// or security groups marks the document for update.
								if ((currentDoc.DontIndex != nextDocument.DontIndex) ||
									(currentDoc.LocationCategory.Name != nextDocument.LocationCategory.Name) ||
									(!AllContentsMatching(currentDoc,nextDocument)) ||
									(!AllSecurityGroupsMatching(currentDoc,nextDocument))){
									//something has changed that needs to be saved, mark the Document
									//to be updated
									instanceDoc = nextDocument;
								}//else nothing has changed, move onto the next Document
							}
						}
						if (instanceDoc!=null){
							//update document location
							instanceDoc.LocationCategory = currentDoc.LocationCategory;
							//update don't index
							instanceDoc.DontIndex = currentDoc.DontIndex;	

							//remove all the instance content categories
							instanceDoc.ContentCategories.Clear();					
							//add back all the content categories of the modified document
							instanceDoc.ContentCategories.AddRange(currentDoc.ContentCategories);
						
							//remove all security groups for doc and add back those of the modified document
							((ArrayList)instanceDoc.SecurityGroups).Clear();					
							((ArrayList)instanceDoc.SecurityGroups).AddRange(currentDoc.SecurityGroups);

							//finally, record the doc to be updated
							docsToDBUpdate.Add(instanceDoc);
						}//else object has been deleted from collection previouslt, or nothing has been modified						
					}//new datalist->doc was modified or not...			
				}
			
				//avoid conflicts when iterating through docs
				int initialDocsCount = docs.Count;
				//remove docs marked for deletion in db			
				foreach(Uri nextUri in urisToRemove){				
					dIndex.RemoveDocument(nextUri.AbsoluteUri);
					//remove item from collection of docs
					for (int i=0;i<docs.Count;i++){
						if (nextUri.AbsoluteUri == ((Document)docs[i]).Uri.AbsoluteUri){
							docs.RemoveAt(i);
							break;
						}
					}
				}
				// The "No documents" label is set only when every listed document was deleted.
				if (urisToRemove.Count == initialDocsCount)
					NoDocLabel.Text = "No documents";
			
				//update docs marked for updating in db
				foreach(Document doc in docsToDBUpdate){
					dIndex.UpdateDocumentCategories(doc);				
					dIndex.UpdateDocumentSecurityGroups(doc);
				}			
				
				DocList.DataSource = docs;
				DocList.DataBind();	
				statusLB.Text = "Saved.";	
				ScriptRegisterWrapper.RegisterStartupScript(this.Page, "refresh","<script type='text/javascript'>top.left.location.reload();</script>");
			}finally{
				if (dIndex != null)
					dIndex.Close();
			}
		}
		/// <summary>
		/// List Item Created
		/// Handles initialization of the input boxes for the colums:
		///		locations, content and security
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void DocList_ItemCreated(object sender, DataListItemEventArgs e){
			// Only data items hold a DocumentRow; header, footer and separator items are skipped.
			if (e.Item.ItemType == ListItemType.Item ||
				e.Item.ItemType == ListItemType.AlternatingItem){
				((DocumentRow)e.Item.FindControl("dataRow")).LocationNames = locationNames;
				((DocumentRow)e.Item.FindControl("dataRow")).ContentNames = contentNames;
				((DocumentRow)e.Item.FindControl("dataRow")).SecurityGroupNames = securityNames;
			}
		}

		/// <summary>
		/// True when both documents hold the same number of content categories and every name in
		/// the first appears in the second; order is ignored.
		/// </summary>
		private bool AllContentsMatching(Document doc, Document item){
			bool found, result;
			if (doc.ContentCategories.Count == item.ContentCategories.Count){
				result = true;
				foreach (ContentCategoryRecord internalContent in doc.ContentCategories){
					found = false;
					foreach(ContentCategoryRecord extContent in item.ContentCategories)
						if (internalContent.Name == extContent.Name){
							found = true;
						}
					//if any pair of categories doesn't match return false
					result = (!found)?false:result;
				}	
			}else result = false;
			
			return result;
		}

		/// <summary>
		/// Same name-set comparison as AllContentsMatching, applied to security groups.
		/// </summary>
		private bool AllSecurityGroupsMatching(Document doc, Document item){
			bool found, result;
			if (doc.SecurityGroups.Count == item.SecurityGroups.Count){
				result = true;
                foreach (SecurityGroupRecord internalSecurity in doc.SecurityGroups){
					found = false;
					foreach(SecurityGroupRecord extSecurity in item.SecurityGroups)
						if (internalSecurity.Name == extSecurity.Name){
							found = true;
						}
					//if any pair of categories doesn't match return false
					result = (!found)?false:result;
				}	
			}else result = false;
			
			return result;
		}
		/// <summary>
		/// function to get documents filtered by directory addressed
		/// </summary>
		/// <returns></returns>
		private ArrayList GetViewDocuments()
		{
			ArrayList all;
			ArrayList ret = new ArrayList();
			bool scheam, isSubDir;
			string[] dirSegments;
			string[] docSegments;
			string scheamReq, scheamDoc, reqUris, docUris;
			
			DocumentIndex dIndex = new DocumentIndex(this.Configuration);
			try{
				string dir = (string)Session["directory"];
			// get all docs and compare url with dir to filter
				all = dIndex.GetIndexedDocuments();    //of Document 

				//check if dir is domain/
				if (dir.StartsWith("file://") && dir.EndsWith(":")){
					//format it correctly
					dir = dir+"/";
				}//else the uri is fine/or ok

				Uri reqUri = new Uri(dir);				
				scheamReq = reqUri.Scheme;
				foreach (Document doc in all){
					scheam = false;
					isSubDir = false;

					//technique used: scheam+reqUris.isBaseOf(docUris) : we do not use the IsBaseOf.

					Uri docUri = doc.Uri;
					scheamDoc = docUri.Scheme;					
					//if the directory is not http scheam, we do only exact path validation below. 
					reqUris = reqUri.PathAndQuery.ToString().ToUpper();
					docUris= docUri.PathAndQuery.ToString().ToUpper();
				
					docSegments = doc.Uri.Segments;	//Document uri segments
					dirSegments = new Uri(dir).Segments;  //dir segments
					//if the 2 uris are from the same scheam.host
					//we do not use the Uri.IsBaseOf as it ignores the case and we need to match the dir names
					if (scheamReq == scheamDoc && scheamReq!="file"){
						//take the path, and comapare the files
						if (docUri.Host.ToString().ToUpper()  == reqUri.Host.ToString().ToUpper()){
							scheam = true;
						}
						//check for www prefixes, i.e. the request Uri is subset of the doc Uris.
						if ((docUri.Host.ToString().Length > reqUri.Host.ToString().Length)  && 
							(reqUri.Host.ToString().ToUpper().Insert(0,"WWW.") == docUri.Host.ToString().ToUpper())){
							//i.e. "http://www.blah..."
							scheam = true;
						}
					}
					else if(scheamReq == "file" && scheamDoc == scheamReq){
						scheam = true;
					}

					if (scheam){//for valid directories only
						if (reqUris == docUris){
							//here is the point... case: all 2 directories are onthe same path base
							isSubDir = true;
						}
						else if ((dirSegments.Length == docSegments.Length) ||(dirSegments.Length == docSegments.Length-1)){						
							//i.e. the case where 2 dirs have the same <domain>/somepath (the dirs might end with "/")
							isSubDir = true;
							for(int i=0;i<dirSegments.Length;i++){					
								//check the dir names match
								isSubDir=isSubDir && ((docSegments[i].ToUpper() == dirSegments[i].ToUpper()) || 
									(docSegments[i].ToUpper() == dirSegments[i].ToUpper()+"/")
									);
							}
							//check the name of doc is a valid doc name
							if (dirSegments.Length==docSegments.Length-1){
								isSubDir = isSubDir && (docSegments[docSegments.Length-1].IndexOf(".") >-1);
							}
						}else{//these dirs are siblings, i.e. ..base/sl and ..base/es
							isSubDir = false;
						}
					}else{//scheams do not match
						isSubDir = false;
					}			
					//validation completed
					if (scheam){//for valid directories only
						if (isSubDir){
							ret.Add(doc);//add matching URI
						}
					}
				}
			}catch(Exception ex){
				throw ex;
			}finally{
				dIndex.Close();
			}
			return ret;
		}

	}
}
