/*
 * List box that, after binding, selects each item whose value equals a security group name on
 * DocRec. If none match, any item valued "default" is selected instead.
 */
using Zallavio.SearchEngine.DataAccess;
using Zallavio.SearchEngine.Documents;
using System.Web.UI.WebControls;

namespace Zallavio.SearchEngine.Admin
{
	public class SecurityListBox : ListBox
	{
		public Document DocRec;
		public SecurityListBox()
		{

		}

		/// <summary>
		/// DocRec must be set before this is called.
		/// </summary>
		public override void DataBind()
		{
			bool hadSelected = false;
			base.DataBind();
			foreach (SecurityGroupRecord s in DocRec.SecurityGroups)
			{
				foreach (ListItem l in this.Items)
				{
					if (l.Value == s.Name)
					{
						l.Selected = true;
						hadSelected = true;
					}
				}
			}
			if (!hadSelected)
			{
				foreach (ListItem l in this.Items)
				{
					if (l.Value == "default")
					{
						l.Selected = true;
					}
				}
			}
		}
	}
}
