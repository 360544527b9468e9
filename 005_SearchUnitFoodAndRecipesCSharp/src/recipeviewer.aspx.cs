/*
 * Shows one recipe by pointing the XML data source at the Recipe element whose id attribute equals
 * the request's id value.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

namespace SearchUnit_Food_And_Recipes_CSharp
{
    public class recipeviewer : Page
    {

        protected Repeater RepeaterTitle;
        protected HtmlForm form1;
        protected Repeater Repeater;
        protected XmlDataSource XmlDataSource1;
        protected void Page_Load(object sender, EventArgs e)
        {
            // A missing id becomes empty, and apostrophes are removed so the value cannot end the
            // quoted XPath literal.
            string id = (Request["id"] ?? string.Empty).Replace("'", string.Empty);
            // For example, id=12 gives Recipes/Recipe[@id='12'].
            XmlDataSource1.XPath = "Recipes/Recipe[@id='" + id + "']";
        }
    }
}
