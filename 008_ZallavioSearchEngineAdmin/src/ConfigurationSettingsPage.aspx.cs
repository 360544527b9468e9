using Zallavio.SearchEngine.Web.ConfigurationEditor;
using Zallavio.SearchEngine.Web.ConfigurationEditor.Web;
using System;
using System.Collections;
using System.Web.UI.WebControls;
namespace Zallavio.SearchEngine.Admin {
	/// <summary>
	/// Web edit page for the Configuration
	/// </summary>
	public class ConfigurationSettingsPage : AdminWebPage {
		private EditorControl editor;
		protected System.Web.UI.HtmlControls.HtmlForm Form1;
		protected Button okButton;
		protected Label mesgLabel;
		protected HyperLink HyperLink1;
		protected PlaceHolder editors;
		protected Button defaultButton;

		/// <summary>
		/// The editor is rebuilt on every load, postbacks included, so the click handlers find it
		/// populated.
		/// </summary>
		protected void Page_Load(object sender, System.EventArgs e) {
            Setup();
			editor = new EditorControl(Configuration);
			editors.Controls.Add(editor);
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

		protected void okButton_Click(object sender, System.EventArgs e) {
			try {
                Hashtable valueEditorSetTable = editor.GetValueEditorSet();
                System.Collections.ICollection Keys = valueEditorSetTable.Keys;
                Hashtable passwordSettingsTable = new Hashtable();
                foreach(System.Reflection.PropertyInfo propertyInfo in Keys){
                    // Every property in the editor set must carry ConfigurationPropertyAttribute,
                    // or attribs[0] throws.
                    object[] attribs = propertyInfo.GetCustomAttributes(typeof(ConfigurationPropertyAttribute), true);
                    ConfigurationPropertyAttribute attrib = attribs[0] as ConfigurationPropertyAttribute;
                    if (attrib.IsPassword)
                    {
                        // Password values are captured before the conversion below overwrites them
                        // with what the masked boxes posted.
                        passwordSettingsTable[propertyInfo] = propertyInfo.GetValue(Configuration, null);
                    }
                }

                // The set is fetched from the editor a second time.
                ValueEditorConvertor.ConvertSetToConfiguration(editor.GetValueEditorSet(),Configuration);
                
                Keys = passwordSettingsTable.Keys;
                 //reset passwords as textboxes show asterixes
                foreach(System.Reflection.PropertyInfo passwordProperty in Keys)
                {
                    if (passwordProperty.GetValue(Configuration,null).ToString().Length == 0)
                    {
                        //then it has been set to empty string (as can't have blank password)
                        //roll back to previously set stuff
                        passwordProperty.SetValue(Configuration, passwordSettingsTable[passwordProperty].ToString(), null);
                    }
                } 
				// Settings are written only after conversion succeeded. A parse failure leaves the
				// stored file as it was.
				ConfigurationManager cm = new ConfigurationManager(IndexDirectory.AbsoluteFilePath);
				cm.SaveSettings(Configuration);
                mesgLabel.Text = "Settings saved.";
		  	} catch (UnableToParseException ex) {
				mesgLabel.Text = System.Web.HttpUtility.HtmlEncode(ex.Message);
			} catch (InvalidOperationException ex) {
				mesgLabel.Text = ex.Message;
			}
		}

		/// <summary>
		/// Only the editor shows defaults here. Nothing is saved until OK is pressed.
		/// </summary>
		protected void defaultButton_Click(object sender, System.EventArgs e) {
			editor.Configuration = new Configuration();
			mesgLabel.Text = "Settings reset to default values.";
		}
	}
}
