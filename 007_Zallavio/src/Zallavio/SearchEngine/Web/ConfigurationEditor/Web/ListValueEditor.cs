/*
 * Shows an ArrayList setting as a multi-line text box, one item a line, and builds a new list from
 * the lines each time Value is read.
 */
using System;
using System.Collections;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Zallavio.SearchEngine.Web.ConfigurationEditor.Web
{
    /// <summary>
    /// Edits a list of texts (an ArrayList), one item a line.
    /// </summary>
    public class ListValueEditor : Control, IValueEditor, INamingContainer
    {
        private readonly ConfigurationPropertyAttribute attribute;
        private readonly TextBox textBox = new TextBox();
        private string label;

        public ListValueEditor(ConfigurationPropertyAttribute attribute)
        {
            this.attribute = attribute;
            label = attribute.Label;
            textBox.ID = "Value";
            textBox.TextMode = TextBoxMode.MultiLine;
            textBox.Rows = 5;
            textBox.Columns = 50;
            Controls.Add(textBox);
        }

        public static bool IsEditorForType(Type type)
        {
            return type == typeof(ArrayList);
        }

        public string LabelText
        {
            set { label = value; }
        }

        public object Value
        {
            get
            {
                ArrayList items = new ArrayList();
                foreach (string line in textBox.Text.Split('\n'))
                {
                    // Whitespace-only lines are dropped. Other lines keep their spaces and lose
                    // only a trailing '\r', so " a " stays " a ".
                    if (line.Trim().Length > 0)
                        items.Add(line.TrimEnd('\r'));
                }
                return items;
            }
            set
            {
                // A null or non-ArrayList value shows as an empty box. Every item must be a string
                // for ToArray(typeof(string)) to succeed.
                ArrayList items = value as ArrayList ?? new ArrayList();
                textBox.Text = String.Join("\n", (string[])items.ToArray(typeof(string)));
            }
        }

        protected override void Render(HtmlTextWriter writer)
        {
            ValueEditorRow.Render(writer, label, attribute, textBox);
        }
    }
}
