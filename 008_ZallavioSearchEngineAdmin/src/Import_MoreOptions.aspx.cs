/*
 * Builds an edit form for one hashtable of option values, picked by the ID request parameter and
 * fetched through MoreOptionsControl.GetData with that ID and the page. Page_Load opens an HTML
 * table in Form1, AddEditors adds one editor per value in sorted key order and records it in
 * propertyControls, and an OK/Cancel button row closes the table. OK collects each editor's
 * current value by key, hands the new hashtable to MoreOptionsControl.SetData and registers a
 * script that closes the window; Cancel only closes it. All controls are rebuilt on every request,
 * postbacks included, so the editors and buttons exist when their click events are raised after
 * Page_Load.
 */
using System;
using System.Collections;
using System.Data;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Zallavio.SearchEngine.Web.ConfigurationEditor;
using Zallavio.SearchEngine.Web.ConfigurationEditor.Web;

namespace Zallavio.SearchEngine.Admin {
	public class Import_MoreOptions : System.Web.UI.Page {
		/// <summary>
		/// Set in Page_Load from the request and reused by _extension and OKButton_Click, so the
		/// same option set is both read and written back.
		/// </summary>
		private string controlID;
		protected System.Web.UI.HtmlControls.HtmlForm Form1;

		/// <summary>
		/// Each read calls GetData again rather than caching, so AddEditors fetches the set once
		/// for its keys and again for every value.
		/// </summary>
		private Hashtable _extension {
			get{ return MoreOptionsControl.GetData(controlID, Page);	}
		}

		/// <summary>
		/// Maps key to editor control, only for values that found an editor; GetValueEditorSet
		/// returns exactly these keys.
		/// </summary>
		private Hashtable propertyControls = new Hashtable();
		private Button OKButton = new Button();
		private Button CancelButton = new Button();

		protected void Page_Load(object sender, System.EventArgs e) {
			controlID=Page.Request.Params["ID"];
			// Opens the table that the editors and the button row are added into; the closing tag
			// is added at the end of Page_Load.
			FindControl("Form1").Controls.Add(new LiteralControl("<table border='0'>"));
			AddEditors();
			OKButton.Text="OK";
			OKButton.Click +=new EventHandler(OKButton_Click);

			CancelButton.Text="Cancel";
			CancelButton.Click +=new EventHandler(CancelButton_Click);

			FindControl("Form1").Controls.Add(new LiteralControl("<tr><td colspan='2'>&nbsp;</td></tr>"));
			FindControl("Form1").Controls.Add(new LiteralControl("<tr>"));
			FindControl("Form1").Controls.Add(new LiteralControl("<td colspan='2' align='center'>"));
			FindControl("Form1").Controls.Add(OKButton);
			FindControl("Form1").Controls.Add(new LiteralControl("&nbsp;"));
			FindControl("Form1").Controls.Add(CancelButton);          
			FindControl("Form1").Controls.Add(new LiteralControl("</td>"));
			FindControl("Form1").Controls.Add(new LiteralControl("</tr>"));    
			FindControl("Form1").Controls.Add(new LiteralControl("</table>"));
	 
		}

		private void AddEditors() {
			ArrayList keys = new ArrayList(_extension.Keys);
			// Sorting fixes the display order; the keys must be mutually comparable strings, or
			// the sort or the foreach cast throws.
			keys.Sort();
			foreach(string s in keys){
				object o = _extension[s];
				ConfigurationPropertyAttribute pa;
				// ArrayList values get a string-list attribute with string items, and every other
				// value gets a plain string attribute; only the text, boolean, list and hashtable
				// editors use it.
				if (o is ArrayList)
					pa = new ConfigurationPropertyAttribute("", null, "",ConfigurationPropertyAttribute.DataType.StringList,null, null, null, typeof(string));
				else pa = new ConfigurationPropertyAttribute("", null, "",ConfigurationPropertyAttribute.DataType.String,null, null, null, null);	
				Control c=null;

				//default to standard editors, support some very basic types
				c=null;
				// The first editor whose IsEditorForType accepts the runtime type is used, and
				// GetType needs a non-null value. A value no editor accepts leaves c null, so it
				// is neither shown nor returned on OK.
				if(TextValueEditor.IsEditorForType(o.GetType())) {
					c =new TextValueEditor(pa);
				} else if(BooleanValueEditor.IsEditorForType(o.GetType())) {
					c =new BooleanValueEditor(pa);
				}else if(ListValueEditor.IsEditorForType(o.GetType())) {
					c = new ListValueEditor(pa);
				}else if(HashtableValueEditor.IsEditorForType(o.GetType())) {
					c = new HashtableValueEditor(pa);
				}else if(EnumValueEditor.IsEditorForType(o.GetType())) {
					// The enum editor is built from the enum's member names and type instead of
					// the attribute.
					c = new EnumValueEditor(Enum.GetNames(o.GetType()), o.GetType(), null);
				}
               
				if(c!=null) {
					propertyControls.Add(s,c);
					((IValueEditor)c).LabelText=s;
					((IValueEditor)c).Value=o;
					Page.FindControl("Form1").Controls.Add(c);       
				}       
			}
		}
		#region Web Form Designer generated code
		override protected void OnInit(EventArgs e) {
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
		private void InitializeComponent() {    
		}
		#endregion

		private void OKButton_Click(object sender, System.EventArgs e) {
			// Saves the edited values before the script that closes the window is registered.
			MoreOptionsControl.SetData(controlID,GetValueEditorSet(),Page);    
			// Register Client Script
			ScriptRegisterWrapper.RegisterClientScriptBlock(Page,"Closer","<script type='text/javascript'>close();</script>");
		}

		private void CancelButton_Click(object sender, System.EventArgs e) {
			// Register Client Script
			ScriptRegisterWrapper.RegisterClientScriptBlock(Page,"Closer","<script type='text/javascript'>close();</script>");
		}

		public Hashtable GetValueEditorSet() {
			Hashtable hash = new Hashtable();
			foreach(string s in propertyControls.Keys){
				hash.Add(s,((IValueEditor)propertyControls[s]).Value);
			}
			return hash;
		}	
		 
	}
}
