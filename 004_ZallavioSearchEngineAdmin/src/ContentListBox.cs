/*
 * List box that, after binding, selects each item whose value equals a content category name on
 * DocRec, or the "default" item when none matched.
 */
using Zallavio.SearchEngine.DataAccess;
using Zallavio.SearchEngine.Documents;
using System.Web.UI.WebControls;

namespace Zallavio.SearchEngine.Admin
{
	public class ContentListBox : ListBox
	{
		public Document DocRec;
		public ContentListBox()
		{

		}

		/// <summary>
		/// DocRec must be set before this is called.
		/// </summary>
		public override void DataBind()
		{
			bool hadSelected = false;
			base.DataBind();
			foreach (ContentCategoryRecord c in DocRec.ContentCategories)
			{
				foreach (ListItem l in this.Items)
				{
					if (l.Value == c.Name)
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
