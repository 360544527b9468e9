/*
 * Shows a yes/no setting as one check box, drawn inside a row by ValueEditorRow; EditorControl
 * picks it for bool properties.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Zallavio.SearchEngine.Web.ConfigurationEditor.Web
{
    /// <summary>
    /// Edits a yes/no value in a check box.
    /// </summary>
    public class BooleanValueEditor : Control, IValueEditor, INamingContainer
    {
        private readonly ConfigurationPropertyAttribute attribute;
        private readonly CheckBox checkBox = new CheckBox();
        private string label;

        public BooleanValueEditor(ConfigurationPropertyAttribute attribute)
        {
            this.attribute = attribute;
            label = attribute.Label;
            // Every editor uses the ID "Value"; INamingContainer prefixes it with this control's
            // ID, so the form names stay distinct.
            checkBox.ID = "Value";
            Controls.Add(checkBox);
        }

        public static bool IsEditorForType(Type type)
        {
            return type == typeof(bool);
        }

        public string LabelText
        {
            set { label = value; }
        }

        public object Value
        {
            get { return checkBox.Checked; }
            // Convert.ToBoolean turns null into false and accepts either a bool or the text "True"
            // or "False".
            set { checkBox.Checked = Convert.ToBoolean(value); }
        }

        protected override void Render(HtmlTextWriter writer)
        {
            ValueEditorRow.Render(writer, label, attribute, checkBox);
        }
    }
}
