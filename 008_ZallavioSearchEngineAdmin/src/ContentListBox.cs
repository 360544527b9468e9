/*
 * List box that, after normal data binding, selects every item whose value matches one of a
 * document's content category names, and selects the "default" item when none match.
 */
using System;
using System.Web.UI.WebControls;
using Zallavio.SearchEngine.Index;
using Zallavio.SearchEngine.Documents;

namespace Zallavio.SearchEngine.Admin
{
    public class ContentListBox : ListBox
    {
        /// <summary>
        /// Must be set before DataBind is called, since its categories drive the selection.
        /// </summary>
        public Document DocRec;

        public override void DataBind()
        {
            Boolean itemSelected = false;
            base.DataBind();

            //looping through the documents categories and setting the corresponding items to selected
            foreach (Zallavio.SearchEngine.DataAccess.ContentCategoryRecord c in DocRec.ContentCategories)
            {
                foreach (ListItem l in this.Items)
                {
                    if (l.Value == c.Name)
                    {
                        l.Selected = true;
                        itemSelected = true;
                    }
                }
            }

            // Reached only when no category matched any item, including a document with no
            // categories.
            if (!itemSelected)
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
