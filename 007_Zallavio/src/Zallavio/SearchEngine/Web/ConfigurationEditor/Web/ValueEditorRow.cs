using System;
using System.Web;
using System.Web.UI;

namespace Zallavio.SearchEngine.Web.ConfigurationEditor.Web
{
    internal static class ValueEditorRow
    {
        /// <summary>
        /// Writes an editor as a table row: its label, the setting's description behind a help
        /// link, and its input.
        /// </summary>
        internal static void Render(HtmlTextWriter writer, string label, ConfigurationPropertyAttribute attribute, Control input)
        {
            writer.Write("<tr><td>" + HttpUtility.HtmlEncode(label));
            if (attribute != null && !String.IsNullOrEmpty(attribute.Description))
            {
                HelpPopUp help = new HelpPopUp();
                help.HelpText = attribute.Description;
                writer.Write(" ");
                help.RenderControl(writer);
            }
            writer.Write("</td><td>");
            input.RenderControl(writer);
            writer.Write("</td></tr>");
        }
    }
}
