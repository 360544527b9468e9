/*
 * A user control that re-runs category assignment for documents already in the index. The hosting
 * page sets Type, which picks the title and help text in Page_Load and also picks which
 * DocumentIndex auto-assign method the button calls. The host also sets Configuration, which the
 * button uses to open the index. ButtonEnabled exposes the button's Enabled state to the host, and
 * the check box decides whether documents that are already assigned are included.
 */
namespace Zallavio.SearchEngine.Admin
{
    using System;
    using System.Web;
    using System.Web.UI.WebControls;
    using System.Web.UI.HtmlControls;
    using Zallavio.SearchEngine.DataAccess;
    using Zallavio.SearchEngine.Web.ConfigurationEditor.Web;

    /// <summary>
    ///		Summary description for CategoryAutoSet.
    /// </summary>
    public class CategoryAutoSet : System.Web.UI.UserControl
    {
        protected PlaceHolder HelpAutoPH;
        protected CheckBox AutoAllCB;
        protected Label LMessage;
        protected Button AutoAssignBT;
        protected Label LTitle;

        public bool ButtonEnabled
        {
            get { return this.AutoAssignBT.Enabled; }
            set { this.AutoAssignBT.Enabled = value; }
        }

        /// <summary>
        /// Defaults to Location, so a host that never sets Type gets location titles and location
        /// assignment.
        /// </summary>
        CategoryType _type= CategoryType.Location;
        public CategoryType Type
        {
            get { return _type; }
            set { _type = value;}
        }

        /// <summary>
        /// Starts as null, so the host must set it before AutoAssignBT_Click runs, because the
        /// click passes it straight to the DocumentIndex constructor.
        /// </summary>
        Configuration _Configuration = null;
        public Configuration Configuration
        {
            get { return _Configuration; }
            set { _Configuration = value; }
        }

        public enum CategoryType
        {
            Location, Content, Security
        }

        protected void Page_Load(object sender, System.EventArgs e)
        {
            Zallavio.SearchEngine.Web.ConfigurationEditor.Web.HelpPopUp helper = new Zallavio.SearchEngine.Web.ConfigurationEditor.Web.HelpPopUp();
            // Security has no test of its own here: it is handled by the final else branch, which
            // sets the security group title and help text.
            if (Type ==  CategoryType.Location)
            {
                helper.HelpText = "Automatically assigns documents to location categories, based on the location root (and any plug-in specified).  Useful when a category has been added after documents have already been imported.  Check the check box to reassign documents that have already been assigned to a category, leave it unchecked to only assign documents that are currently in the default category.";
                this.LTitle.Text = "Auto assign documents to locations";
            }
            else if (Type == CategoryType.Content)
            {
                helper.HelpText = "Automatically assigns documents to content categories, based on logic from a plug-in specified.  Useful when a category has been added after documents have already been imported.  Check the check box to reassign documents that have already been assigned to a category, leave it unchecked to only assign documents that are currently in the default category.";
                this.LTitle.Text = "Auto assign documents to contents";
            }
            else
            {
                this.LTitle.Text = "Auto assign documents to security groups";
                helper.HelpText = "Automatically assigns documents to security groups, based on the root (and any plug-in specified).  Useful when a group has been added after documents have already been imported.  Check the check box to reassign documents that have already been assigned to a group, leave it unchecked to only assign documents that are currently in the default group.";
            }
            this.HelpAutoPH.Controls.Add(helper);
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

        /// <summary>
        /// Opens the index, calls the one auto-assign method that matches Type, and closes the
        /// index in finally even if assignment throws. Because the message is set after the finally
        /// block, it appears only when no exception escapes.
        /// </summary>
        protected void AutoAssignBT_Click(object sender, System.EventArgs e)
        {
            Zallavio.SearchEngine.Index.DocumentIndex index = new Zallavio.SearchEngine.Index.DocumentIndex(this.Configuration);
            try
            {
                if (Type == CategoryType.Location)
                {
                    // The check box is inverted. Unchecked passes true, which the help text
                    // describes as assigning only documents still in the default category. Checked
                    // passes false, so already assigned documents are reassigned too.
                    index.AutoAssignDocumentLocation(!AutoAllCB.Checked);
                }
                else if (Type == CategoryType.Content)
                {
                    index.AutoAssignDocumentContent(!AutoAllCB.Checked);
                }
                else if (Type == CategoryType.Security)
                {
                    index.AutoAssignDocumentSecurityGroup(!AutoAllCB.Checked);
                }
            }
            finally
            {
                index.Close();
            }

            this.LMessage.Text = "Documents have been reassigned.";
        }
    }
}
