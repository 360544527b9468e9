using System;
using System.Collections;
using System.Data;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Zallavio.SearchEngine.Admin;
using Zallavio.SearchEngine.Web.ConfigurationEditor;
using Zallavio.SearchEngine.Web.ConfigurationEditor.Web;
using System.Reflection;
using Zallavio.SearchEngine.License;

namespace Zallavio.SearchEngine.Admin
{
	public class ConfigurationSettingsPage : AdminWebPage
	{
			
		protected System.Web.UI.HtmlControls.HtmlForm Form1;			
		protected System.Web.UI.WebControls.Button okButton;
		protected System.Web.UI.WebControls.Label mesgLabel;		
		protected System.Web.UI.WebControls.HyperLink HyperLink1;
		private EditorControl editor;
		protected System.Web.UI.WebControls.PlaceHolder editors;

		protected System.Web.UI.WebControls.Button defaultButton;

		protected void Page_Load(object sender, System.EventArgs e)
		{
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
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
		}
		#endregion

		/// <summary>
		/// Password fields are shown blank, so a blank submission would wipe the stored password.
		/// The old values are captured before the conversion overwrites them.
		/// </summary>
		protected void okButton_Click(object sender, System.EventArgs e)
		{	
			try
			{
				//get the list of parameters from the box set
				Hashtable valueEditorSet = editor.GetValueEditorSet();
				ICollection keys = valueEditorSet.Keys;
				Hashtable passwordProperties = new Hashtable();
				foreach(PropertyInfo key in keys)
				{					
					// Every edited property must carry ConfigurationPropertyAttribute, otherwise
					// the indexing throws.
					if((key.GetCustomAttributes(typeof(ConfigurationPropertyAttribute), true)[0] as ConfigurationPropertyAttribute).IsPassword)
					{
						passwordProperties[key] = key.GetValue(Configuration,null);
					}
				}

				//set the values on the Configuration object, do it firstly because it validates the string parameters for 
				//correct form
				ValueEditorConvertor.ConvertSetToConfiguration(editor.GetValueEditorSet(), Configuration);
				keys = passwordProperties.Keys;
				//make any password parameters default to the original value if they were left blank
				foreach(PropertyInfo key in keys)
				{					
					// A password left blank falls back to the value captured before the
					// conversion.
					if(key.GetValue(Configuration,null).ToString().Length == 0)
					{
						key.SetValue(Configuration, passwordProperties[key].ToString(), null);
					}
				}
				
				//create the configuration manager initialized from the index directory
				ConfigurationManager cm = new ConfigurationManager(IndexDirectory.AbsoluteFilePath);

				//save the settings
				cm.SaveSettings(Configuration);
				mesgLabel.Text = "Settings saved.";
			}
			catch(Zallavio.SearchEngine.Web.ConfigurationEditor.UnableToParseException ex)
			{
				mesgLabel.Text = HttpUtility.HtmlEncode(ex.Message);
			}
			catch(InvalidOperationException ex)
			{
				mesgLabel.Text = ex.Message;
			}
		}

		protected void defaultButton_Click(object sender, System.EventArgs e)
		{
			// Only resets the editor's view. Nothing is saved until OK is pressed.
			editor.Configuration = new Configuration();
			mesgLabel.Text = "Settings reset to default values.";
		}

		
	}
}
