using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Zallavio.SearchEngine.DataAccess;

namespace Zallavio.SearchEngine.Admin
{
	/// <summary>
	/// List box that selects the content categories of DocRec after binding; DocRec must be set
	/// before DataBind.
	/// </summary>
	public class ContentListBox : System.Web.UI.WebControls.ListBox
	{
        public DocumentRecord DocRec;
	
		//must be overriden due to FireFox bug with databinder.eval coupled with an Arraylist property as the dataset
		//the CategoryNames returns an Arraylist
		//FF calls the function once for each element of the arraylist PER LISTBOX!!!
		//Thus this containing control looks only for the element in the this list that is selected!!
		public override void DataBind()
		{
            bool selected = false;
            base.DataBind();

            foreach (ContentCategoryRecord rec in DocRec.ContentCategories)
            {
                foreach (ListItem item in this.Items)
                {
                    if (item.Value == rec.Name)
                    {
                        item.Selected = true;
                        selected = true; //this suppresses the default category being selected, if the list has no ccs in the DataBase
                    }
                }
            }//End of foreach

            // A document with no matching category falls back to the item whose value is
            // "default".
            if (!selected)
                foreach (ListItem item in this.Items)
                {
                    if (item.Value == "default")
                        item.Selected = true;
                }
		}
	}
}
