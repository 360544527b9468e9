using System;
using System.Web.UI.WebControls;
using Zallavio.SearchEngine.Index;
using Zallavio.SearchEngine.Documents;

namespace Zallavio.SearchEngine.Admin
{
    /// <summary>
    /// List box that, after normal data binding, selects every item whose value matches one of a
    /// document's security group names, and selects the "default" item when none match.
    /// </summary>
    public class SecurityListBox : ListBox
    {
        /// <summary>
        /// Must be set before DataBind is called, since its groups drive the selection.
        /// </summary>
        public Document DocRec;

        public override void DataBind()
        {
            Boolean itemSelected = false;
            base.DataBind();

            //looping through the documents groups and setting the corresponding items to selected
            foreach (Zallavio.SearchEngine.DataAccess.SecurityGroupRecord s in (System.Collections.ArrayList)DocRec.SecurityGroups)
            {                
                foreach (ListItem l in this.Items)
                {
                    if (l.Value == s.Name)
                    {
                        l.Selected = true;
                        itemSelected = true;
                    }
                }
            }

            // Reached only when no group matched any item, including a document with no groups.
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
