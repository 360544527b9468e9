/*
 * User control that reruns automatic category assignment for one kind of category, chosen by its
 * Type property: location, content or security group. Page_Load picks the title and help text from
 * Type, and the click handler opens a DocumentIndex on the Configuration property. Both must
 * therefore be set by the host before these run; Type is Location if never set. The check box
 * decides whether documents already assigned to a category are reassigned too.
 */
using System;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Zallavio.SearchEngine.Admin;
using Zallavio.SearchEngine.Index;

namespace Zallavio.SearchEngine.Admin
{
	public class CategoryAutoSet : System.Web.UI.UserControl
	{
		/// <summary>
		/// Passes straight through to the auto assign button, so the host can turn the action off.
		/// </summary>
		public bool ButtonEnabled
		{
			get
			{
				return AutoAssignBT.Enabled;
			}
			set
			{
				AutoAssignBT.Enabled = value;
			}
		}
		public enum CategoryType { Location, Content, Security };

		private CategoryType _type;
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
		
		private Configuration _Configuration;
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


		protected System.Web.UI.WebControls.PlaceHolder HelpAutoPH;
		protected System.Web.UI.WebControls.Label LTitle;
		protected System.Web.UI.WebControls.Label LMessage;
		protected System.Web.UI.WebControls.CheckBox AutoAllCB;
		protected System.Web.UI.WebControls.Button AutoAssignBT;

		protected void Page_Load(object sender, System.EventArgs e)
		{

			Zallavio.SearchEngine.Web.ConfigurationEditor.Web.HelpPopUp helps = new Zallavio.SearchEngine.Web.ConfigurationEditor.Web.HelpPopUp();
			// Any Type other than Location and Content falls through to the security group texts.
			if(Type == CategoryType.Location)
			{
				helps.HelpText = "Automatically assigns documents to location categories, based on the location root (and any plug-in specified).  Useful when a category has been added after documents have already been imported.  Check the check box to reassign documents that have already been assigned to a category, leave it unchecked to only assign documents that are currently in the default category.";
				LTitle.Text = "Auto assign documents to locations";
			}
			else if(Type == CategoryType.Content)
			{
				helps.HelpText = "Automatically assigns documents to content categories, based on logic from a plug-in specified.  Useful when a category has been added after documents have already been imported.  Check the check box to reassign documents that have already been assigned to a category, leave it unchecked to only assign documents that are currently in the default category.";
				LTitle.Text = "Auto assign documents to contents";
			}
			else
			{
				LTitle.Text = "Auto assign documents to security groups";
				helps.HelpText = "Automatically assigns documents to security groups, based on the root (and any plug-in specified).  Useful when a group has been added after documents have already been imported.  Check the check box to reassign documents that have already been assigned to a group, leave it unchecked to only assign documents that are currently in the default group.";
			}

			HelpAutoPH.Controls.Add(helps);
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
		/// Runs the auto assignment that matches Type on a fresh index and reports success once it
		/// returns.
		/// </summary>
		protected void AutoAssignBT_Click(object sender, System.EventArgs e)
		{
			DocumentIndex idx = new DocumentIndex(Configuration);
			try
			{
				if(Type == CategoryType.Location)
				{
					// The argument is the negation of the check box, so an unchecked box passes
					// true; per the help text, that limits the run to documents still in the
					// default category.
					idx.AutoAssignDocumentLocation(!AutoAllCB.Checked);
				}
				else if(Type == CategoryType.Content)
				{
					idx.AutoAssignDocumentContent(!AutoAllCB.Checked);
				}
				else if(Type == CategoryType.Security)
				{
					// Unlike Page_Load, Security is tested explicitly here, so no other value
					// triggers an assignment.
					idx.AutoAssignDocumentSecurityGroup(!AutoAllCB.Checked);
				}
			}
			finally
			{
				// Closed even when the assignment throws; in that case the success message below
				// is never set.
				idx.Close();
			}
			LMessage.Text = "Documents have been reassigned.";
		}
	}
}
