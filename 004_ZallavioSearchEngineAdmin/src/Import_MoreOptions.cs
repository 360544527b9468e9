/*
 * Shows a popup page that edits an extension-options hashtable identified by the "ID" query
 * parameter. On every load it reads the hashtable through MoreOptionsControl.GetData, builds one
 * value editor per key in sorted key order, and appends the editors with OK and Cancel buttons
 * inside a hand-written table. OK collects each editor's value into a new hashtable, saves it with
 * MoreOptionsControl.SetData under the same ID, and closes the window through client script.
 * Cancel only closes. ImportTestPage later reads the saved options by that ID.
 */
namespace Zallavio.SearchEngine.Admin {
    using System;
    using System.Collections;
    using System.Data;
    using System.Web;
    using System.Web.SessionState;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using Zallavio.SearchEngine;
    using Zallavio.SearchEngine.Web.ConfigurationEditor.Web;
    using Zallavio.SearchEngine.Web.ConfigurationEditor;
        
    public class Import_MoreOptions : System.Web.UI.Page {
        string controlID;
        protected System.Web.UI.HtmlControls.HtmlForm Form1;

        /// <summary>
        /// Maps each key to its editor control so GetValueEditorSet can read the edited values
        /// back.
        /// </summary>
        private Hashtable propertyControls=new Hashtable();


        /// <summary>
        /// Calls GetData on every access instead of caching the result.
        /// </summary>
        Hashtable _extension {
            get {
                return MoreOptionsControl.GetData(this.controlID, this.Page);
            }
        }
        
        /// <summary>
        /// Editors and buttons are rebuilt and the click handlers attached on every request,
        /// including postbacks, so the controls exist again when their posted values and click
        /// events are handled.
        /// </summary>
        protected void Page_Load(object sender, System.EventArgs e) {
            this.controlID=Request.Params["ID"];
            // The opening and closing table tags are literal controls around the editors, so the
            // editors must be added between them.
            FindControl("Form1").Controls.Add(new LiteralControl("<table border='0'>"));
            AddEditors();
            OKButton.Text="OK";
            OKButton.Click+=new EventHandler(this.OKButton_Click);
            CancelButton.Text="Cancel";
            CancelButton.Click+=new EventHandler(this.CancelButton_Click);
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
            // Sorting fixes the display order; the foreach cast requires every key to be a string.
            ArrayList keys = new ArrayList(this._extension.Keys);
            keys.Sort();
            
            foreach(string key in keys) {
                object value = _extension[key];
                ConfigurationPropertyAttribute cpa;
               // ArrayList values get a StringList attribute with string elements; every other
               // value gets a plain String attribute.
               if (value is ArrayList) {
                    cpa = new Zallavio.SearchEngine.Web.ConfigurationEditor.ConfigurationPropertyAttribute("",
                        null,
                        "",
                        ConfigurationPropertyAttribute.DataType.StringList,
                        null,
                        null,
                        null,
                        typeof(string));
                }
               else {
                   cpa = new Zallavio.SearchEngine.Web.ConfigurationEditor.ConfigurationPropertyAttribute("", //displayname - displayed on web form
                   null, //actual property name
                   "", //description
                  ConfigurationPropertyAttribute.DataType.String,
                   null, //enumeration type, or null
                   null, //enumeration values, as a string delimiter separated, or null
                   null, //delimiter for comma separated enumeration values, default is comma ','
                   null
                   );
               }
                    System.Web.UI.Control tb= null;

                    // The editor types are tried in this order and the first that accepts the
                    // value's type is used; an enum editor is built from the names of the value's
                    // own enum type.
                    if(TextValueEditor.IsEditorForType(value.GetType()))
                        tb = new TextValueEditor(cpa);
                    else if(BooleanValueEditor.IsEditorForType(value.GetType()))
                        tb = new BooleanValueEditor(cpa);
                    else if(ListValueEditor.IsEditorForType(value.GetType()))
                        tb = new ListValueEditor(cpa);
                    else if (HashtableValueEditor.IsEditorForType(value.GetType()))
                        tb = new HashtableValueEditor(cpa);
                    else if ((EnumValueEditor.IsEditorForType(value.GetType())))
                        tb = new EnumValueEditor(Enum.GetNames(value.GetType()), value.GetType(), null);
                    

                // A key whose value no editor accepts gets no control, so it is absent from
                // GetValueEditorSet and missing from the hashtable OK saves.
                if(tb!=null) {
                    this.propertyControls.Add(key, tb);
                    ((IValueEditor)tb).LabelText=key;
                    ((IValueEditor)tb).Value=value;
                    this.Page.FindControl("Form1").Controls.Add(tb);
                }
            }
        }
        
        protected override void OnInit(EventArgs e) {
            InitializeComponent();
            base.OnInit(e);
        }


        #region Web Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
        }
        #endregion

      	/// <summary>
      	/// Created in code rather than declared in markup; Page_Load places them and wires their
      	/// handlers.
      	/// </summary>
      	private System.Web.UI.WebControls.Button OKButton=new System.Web.UI.WebControls.Button();
		private System.Web.UI.WebControls.Button CancelButton=new System.Web.UI.WebControls.Button();


		private void OKButton_Click(object sender, System.EventArgs e)
		{
            // Saves under the same ID the data was loaded from, replacing the options with the
            // edited set.
            Zallavio.SearchEngine.Web.ConfigurationEditor.Web.MoreOptionsControl.SetData(this.controlID, this.GetValueEditorSet(), this.Page);
            
			// The "Closer" script runs when the postback response loads and closes the popup
			// window.
			ScriptRegisterWrapper.RegisterClientScriptBlock(this.Page,
				"Closer","<script type='text/javascript'>close();</script>");
		}

        private void CancelButton_Click(object sender, System.EventArgs e) {
            ScriptRegisterWrapper.RegisterClientScriptBlock(	this.Page,
				"Closer","<script type='text/javascript'>close();</script>");
        }

        /// <summary>
        /// Builds a new hashtable from the editors' current values, one entry per key that got an
        /// editor.
        /// </summary>
        public Hashtable GetValueEditorSet() {
            Hashtable ret=new Hashtable();
            foreach(string key in this.propertyControls.Keys) {
                ret.Add(key, ((IValueEditor)this.propertyControls[key]).Value);
            }
            return ret;
        }
    }
}
