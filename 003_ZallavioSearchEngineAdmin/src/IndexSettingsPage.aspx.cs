/*
 * Shows the current index configuration in an editor and saves changes back to the index
 * directory. Page_Load runs Setup to load Configuration, then builds an EditorControl on it. The
 * OK handler copies the editor's values into Configuration and saves them through
 * ConfigurationManager. The defaults handler puts a fresh Configuration into the editor.
 */
using System;
using System.ComponentModel;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Zallavio.SearchEngine.DataAccess;
using Zallavio.SearchEngine.Web.ConfigurationEditor.Web;
using Zallavio.SearchEngine.Web.ConfigurationEditor;

namespace Zallavio.SearchEngine.Admin
{
	public class ConfigurationSettingsPage : AdminWebPage
	{
		#region controls and global variables

		protected System.Web.UI.WebControls.Button okButton;
				
		private EditorControl editor;

        protected System.Web.UI.WebControls.Label mesgLabel;
        protected System.Web.UI.WebControls.HyperLink HyperLink1;
        protected System.Web.UI.WebControls.PlaceHolder editors;
        protected System.Web.UI.WebControls.Button defaultButton;
        #endregion        

        private void Page_Load(object sender, System.EventArgs e)
		{
			this.Setup();

			// Created and added on each load, postbacks included, because a control added in code
			// must exist again for its posted values to be read by the click handlers.
			editor = new EditorControl(this.Configuration);

			editors.Controls.Add(editor);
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
            this.okButton.Click += new System.EventHandler(this.okButton_Click);
            this.defaultButton.Click += new System.EventHandler(this.defaultButton_Click);
            this.Load += new System.EventHandler(this.Page_Load);

        }
		#endregion
		
		private void okButton_Click(object sender, System.EventArgs e)
		{
			try
			{
				// Edited values go into the same Configuration object that Setup filled, which is
				// then written to the index directory. If either step throws one of the caught
				// types, its message replaces the saved text.
				ValueEditorConvertor.ConvertSetToConfiguration
					(editor.GetValueEditorSet()
					, this.Configuration);

                ConfigurationManager manager = new ConfigurationManager(this.IndexDirectory.AbsoluteFilePath);
                manager.SaveSettings(this.Configuration);

				mesgLabel.Text = "Settings saved.";

			}
			catch(UnableToParseException exc)
			{
                // Parse messages are HTML-encoded before they are put in the label.
                this.mesgLabel.Text = System.Web.HttpUtility.HtmlEncode(exc.Message);
			}
			catch(InvalidOperationException exc)
			{
				mesgLabel.Text = exc.Message;
			}
		}

		private void defaultButton_Click(object sender, EventArgs e)
		{
			// Only the editor receives the defaults, and this handler does not save them; they are
			// stored when OK is pressed.
			this.editor.Configuration = new Configuration();
			this.mesgLabel.Text = "Settings reset to default values.";
		}
    }
}
