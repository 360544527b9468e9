/*
 * Renders a popup form that edits a set of named option values, which MoreOptionsControl.GetData
 * returns for the ID in the request parameters. Page_Load opens an HTML table in Form1, and
 * AddEditors adds one value editor for each value whose type an editor class accepts. OK and
 * Cancel buttons then close the table. On OK, GetValueEditorSet reads every editor back into a new
 * Hashtable keyed by property name, and SetData stores it under the same ID. Both buttons then
 * send a script that closes the browser window.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Zallavio.SearchEngine.Web.ConfigurationEditor;
using Zallavio.SearchEngine.Web.ConfigurationEditor.Web;

namespace Zallavio.SearchEngine.Admin
{
	public class Import_MoreOptions : System.Web.UI.Page
	{
		#region Page Elements

		private Hashtable propertyControls = new Hashtable(); //<String, HtmlValueEditor> <Property name, HtmlValueEditor>

		private System.Web.UI.WebControls.Button OKButton = new System.Web.UI.WebControls.Button();
		private System.Web.UI.WebControls.Button CancelButton = new System.Web.UI.WebControls.Button();

		#endregion

		private string controlID;

		/// <summary>
		/// Each read calls GetData again with the current controlID, so it only means something
		/// after Page_Load has set that field.
		/// </summary>
		private Hashtable _extension
		{
			get
			{
				return MoreOptionsControl.GetData(controlID, Page);
			}
		}
	
		private void Page_Load(object sender, System.EventArgs e)
		{
			controlID = Page.Request.Params["ID"];

			// The editors and buttons are rebuilt on every request, postbacks included. ASP.NET
			// raises the button Click handlers after Load, and this rebuild lets those handlers
			// find their controls.
			FindControl("Form1").Controls.Add( new LiteralControl("<table border='0'>") );

			AddEditors();

			// OK button
			OKButton.Text = "OK";
			OKButton.Click += new System.EventHandler(OKButton_Click);

			// Cancel button
			CancelButton.Text = "Cancel";
			CancelButton.Click += new System.EventHandler(CancelButton_Click);

			FindControl("Form1").Controls.Add( new LiteralControl("<tr><td colspan='2'>&nbsp;</td></tr>") );// spacer
			FindControl("Form1").Controls.Add( new LiteralControl("<tr>") );
			FindControl("Form1").Controls.Add( new LiteralControl("<td colspan='2' align='center'>") );
			FindControl("Form1").Controls.Add( OKButton );
			FindControl("Form1").Controls.Add( new LiteralControl("&nbsp;") );
			FindControl("Form1").Controls.Add( CancelButton );
			FindControl("Form1").Controls.Add( new LiteralControl("</td>") );
			FindControl("Form1").Controls.Add( new LiteralControl("</tr>") );

			FindControl("Form1").Controls.Add( new LiteralControl("</table>") );
		}

		private void AddEditors()
		{
			foreach (String key in _extension.Keys)
			{
				object value = _extension[key];
				ConfigurationPropertyAttribute cpa;

				// ArrayList values get a List attribute with string as the element type; every
				// other value gets a Text attribute.
				if (value is ArrayList)
				{
					cpa = new ConfigurationPropertyAttribute("", null, "", ConfigurationPropertyAttribute.DataType.List, null, null, null, typeof(string));
				}
				else
				{
					cpa = new ConfigurationPropertyAttribute("", null, "", ConfigurationPropertyAttribute.DataType.Text, null, null, null, null);
				}

				// The type checks run in this order, and the first editor that accepts the type
				// wins; the enum editor is built from the enum's names instead of the attribute. A
				// value that no editor accepts gets no control and is left out of what OK saves.
				System.Web.UI.Control valueEditor = null;
				if (TextValueEditor.IsEditorForType(value.GetType()))
					valueEditor = new TextValueEditor(cpa);
				else if (BooleanValueEditor.IsEditorForType(value.GetType()))
					valueEditor = new BooleanValueEditor(cpa);
				else if (ListValueEditor.IsEditorForType(value.GetType()))
					valueEditor = new ListValueEditor(cpa);
				else if (HashtableValueEditor.IsEditorForType(value.GetType()))
					valueEditor = new HashtableValueEditor(cpa);
				else if(EnumValueEditor.IsEditorForType(value.GetType()))
					valueEditor = new EnumValueEditor(Enum.GetNames(value.GetType()), value.GetType(), null);

				if(valueEditor != null)
				{
					// The keys come from a Hashtable, so Add never meets a duplicate here.
					propertyControls.Add(key, valueEditor);

                    (valueEditor as IValueEditor).LabelText = key;
                    (valueEditor as IValueEditor).Value = value;

					Page.FindControl("Form1").Controls.Add(valueEditor);
				}
			}
		}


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

		private void OKButton_Click(object sender, System.EventArgs e)
		{
			// Saves the editors' current values under the same ID that Page_Load read, then closes
			// the window through a client script.
			MoreOptionsControl.SetData(controlID, GetValueEditorSet(), Page);
			Page.RegisterClientScriptBlock("Closer", "<script type='text/javascript'>close();</script>");
		}

		private void CancelButton_Click(object sender, System.EventArgs e)
		{
			Page.RegisterClientScriptBlock("Closer", "<script type='text/javascript'>close();</script>");
		}

		public Hashtable GetValueEditorSet()
		{
			Hashtable values = new Hashtable();
			foreach (String name in propertyControls.Keys)
			{
				values.Add(name, (propertyControls[name] as IValueEditor).Value);
			}
			return values;
		}
	}
}
