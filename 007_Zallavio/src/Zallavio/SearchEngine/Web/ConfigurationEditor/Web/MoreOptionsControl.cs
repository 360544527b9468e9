/*
 * Renders a plain HTML button that opens TargetPage in a popup, passing this control's client ID.
 * The options live in the session under the client ID plus "_MoreOptions". The popup page reaches
 * the same Hashtable through the static GetData and SetData, using the ID from its query string.
 */
using System.Collections;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Zallavio.SearchEngine.Web.ConfigurationEditor.Web
{
    /// <summary>
    /// A button that opens TargetPage?ID=(its client id) in a window, where the options kept in
    /// the session under (client id)_MoreOptions are edited.
    /// </summary>
    public class MoreOptionsControl : WebControl
    {
        private const string SessionKeySuffix = "_MoreOptions";
        private string text = "";
        private string targetPage = "";

        public MoreOptionsControl()
            : base(HtmlTextWriterTag.Input)
        {
        }

        public string Text
        {
            set { text = value; }
        }

        public string TargetPage
        {
            set { targetPage = value; }
        }

        public Hashtable Data
        {
            // Needs the control to be on a page with session state. It is null when nothing, or
            // something other than a Hashtable, is stored.
            get { return GetData(ClientID, Page); }
        }

        /// <summary>
        /// Keeps the options; null clears them.
        /// </summary>
        public void SetData(Hashtable data)
        {
            SetData(ClientID, data, Page);
        }

        public static Hashtable GetData(string controlID, Page page)
        {
            return page.Session[controlID + SessionKeySuffix] as Hashtable;
        }

        public static void SetData(string controlID, Hashtable data, Page page)
        {
            page.Session[controlID + SessionKeySuffix] = data;
        }

        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            writer.AddAttribute(HtmlTextWriterAttribute.Type, "button");
            writer.AddAttribute(HtmlTextWriterAttribute.Value, text);
            // The window name 'moreOptions' makes later clicks reuse the same browser window.
            writer.AddAttribute(HtmlTextWriterAttribute.Onclick, "window.open('" + targetPage + "?ID=" + ClientID + "', 'moreOptions', 'width=500,height=400,scrollbars=yes,resizable=yes');");
            // Called last so the base class still adds its own attributes, such as id, class and
            // style.
            base.AddAttributesToRender(writer);
        }
    }
}
