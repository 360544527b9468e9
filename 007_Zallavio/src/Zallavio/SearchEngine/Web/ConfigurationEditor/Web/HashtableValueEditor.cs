/*
 * Shows a Hashtable setting as a multi-line text box and parses the text into a new Hashtable each
 * time Value is read.
 */
using System;
using System.Collections;
using System.Text;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Zallavio.SearchEngine.Web.ConfigurationEditor.Web
{
    /// <summary>
    /// Edits a Hashtable of texts, one name=value pair a line.
    /// </summary>
    public class HashtableValueEditor : Control, IValueEditor, INamingContainer
    {
        private readonly ConfigurationPropertyAttribute attribute;
        private readonly TextBox textBox = new TextBox();
        private string label;

        public HashtableValueEditor(ConfigurationPropertyAttribute attribute)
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
            return type == typeof(Hashtable);
        }

        public string LabelText
        {
            set { label = value; }
        }

        public object Value
        {
            get
            {
                Hashtable pairs = new Hashtable();
                // Splitting on '\n' and trimming a trailing '\r' accepts both Unix and Windows
                // line ends; blank and whitespace-only lines are skipped.
                foreach (string line in textBox.Text.Split('\n'))
                {
                    string pair = line.TrimEnd('\r');
                    if (pair.Trim().Length == 0)
                        continue;
                    int equals = pair.IndexOf('=');
                    // IndexOf gives -1 when there is no '=' and 0 when the line starts with one;
                    // both leave no name and are rejected. Only the first '=' splits the line, so
                    // "a=b=c" gives name "a" and value "b=c". Spaces are kept, so "a = b" gives "a
                    // " and " b".
                    if (equals < 1)
                        throw new UnableToParseException("'" + pair + "' in " + label + " is not of the form name=value.");
                    // A repeated name keeps its last value.
                    pairs[pair.Substring(0, equals)] = pair.Substring(equals + 1);
                }
                return pairs;
            }
            set
            {
                StringBuilder text = new StringBuilder();
                if (value != null)
                {
                    // Hashtable order is not fixed, so the lines come out in no set order; a null
                    // setting shows as empty text.
                    foreach (DictionaryEntry entry in (Hashtable)value)
                        text.Append(entry.Key).Append('=').Append(entry.Value).Append('\n');
                }
                textBox.Text = text.ToString();
            }
        }

        protected override void Render(HtmlTextWriter writer)
        {
            ValueEditorRow.Render(writer, label, attribute, textBox);
        }
    }
}
