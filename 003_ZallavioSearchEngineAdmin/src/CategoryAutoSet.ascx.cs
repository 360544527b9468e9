/*
 * User control that reassigns indexed documents to categories. The host page sets Type to choose
 * location or content categories and sets Configuration. The button opens a DocumentIndex with
 * that configuration and runs the matching auto-assign method.
 */
using System;
using System.ComponentModel;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Zallavio.SearchEngine.DataAccess;
using Zallavio.SearchEngine.Index;
using Zallavio.SearchEngine.Web.ConfigurationEditor.Web;

namespace Zallavio.SearchEngine.Admin
{
	/// <summary>
	///		Auto ASsigns Documents to category.
	/// </summary>
	public class CategoryAutoSet : System.Web.UI.UserControl
	{
        protected System.Web.UI.WebControls.PlaceHolder HelpAutoPH;
        protected System.Web.UI.WebControls.CheckBox AutoAllCB;
        protected System.Web.UI.WebControls.Label LMessage;
        protected System.Web.UI.WebControls.Button AutoAssignBT;

        /// <summary>
        /// Exposes the button's Enabled flag so the host page can switch the action off.
        /// </summary>
        public bool ButtonEnabled
        {
            get
            {
                return this.AutoAssignBT.Enabled;
            }
            set
            {
                this.AutoAssignBT.Enabled = value;
            }
        }

        public enum CategoryType {Location=0, Content=1 }

        /// <summary>
        /// Location is used when the host does not set Type.
        /// </summary>
        CategoryType _type = CategoryType.Location;

        public CategoryType Type
        {
            get
            {
                return _type;
            }
            set
            {
                _type = value;
            }
        }

        /// <summary>
        /// Null until the host sets it; the click handler passes it unchanged to DocumentIndex.
        /// </summary>
        Configuration _Configuration = null;

        public Configuration Configuration
        {
            get
            {
                return _Configuration;
            }
            set
            {
                _Configuration = value;
            }
        }

        private void Page_Load(object sender, System.EventArgs e)
		{
            HelpPopUp help = 
                new HelpPopUp();

            // Type is read here during Load, so the help text follows the value set by then.
            help.HelpText = "Automatically assigns documents to "+(Type==CategoryType.Location?"location":"content") + 
                " categories, based on " +(Type==CategoryType.Location?"the location root (and any plug-in specified)":"logic from a plug-in specified")+
                ".  Useful when a category has been added after documents have already been imported.  Check the check box to reassign documents that have already been assigned to a category, leave it unchecked to only assign documents that are currently in the default category.";

            this.HelpAutoPH.Controls.Add(help);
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
            this.AutoAssignBT.Click += new System.EventHandler(this.AutoAssignBT_Click);
            this.Load += new System.EventHandler(this.Page_Load);

        }
		#endregion

		private void AutoAssignBT_Click(object sender, System.EventArgs e)
		{
			// Open runs before the try, so if it throws, Close is not called and no message is
			// set.
			DocumentIndex document = new DocumentIndex(this.Configuration);
			document.Open();

			try
			{
				// The enum has two values, so exactly one of the two checks runs. The argument is
				// true when the box is unchecked; the help text says unchecked assigns only
				// documents still in the default category, while checked reassigns all.
				if(Type == CategoryType.Location)
					document.AutoAssignDocumentLocation(!this.AutoAllCB.Checked);
				if(Type == CategoryType.Content)
					document.AutoAssignDocumentContent(!this.AutoAllCB.Checked);
			}
			finally
			{
				document.Close();
			}

			// Set only after Close returns, so a failure leaves the label as it was.
			LMessage.Text = "Documents have been reassigned.";
		}
    }
}
