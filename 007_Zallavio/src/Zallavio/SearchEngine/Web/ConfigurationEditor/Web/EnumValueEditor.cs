/*
 * Shows an enum setting as a drop-down of its names and turns the chosen name back into a value of
 * the enum type given at construction.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Zallavio.SearchEngine.Web.ConfigurationEditor.Web
{
    /// <summary>
    /// Edits an enum value in a drop-down list of the given names.
    /// </summary>
    public class EnumValueEditor : Control, IValueEditor, INamingContainer
    {
        private readonly ConfigurationPropertyAttribute attribute;
        private readonly DropDownList list = new DropDownList();
        private readonly Type enumType;
        private string label;

        public EnumValueEditor(string[] names, Type enumType, ConfigurationPropertyAttribute attribute)
        {
            this.attribute = attribute;
            this.enumType = enumType;
            // Without an attribute, the label stays empty until LabelText sets it.
            label = attribute == null ? "" : attribute.Label;
            list.ID = "Value";
            foreach (string name in names)
                list.Items.Add(name);
            Controls.Add(list);
        }

        public static bool IsEditorForType(Type type)
        {
            return type.IsEnum;
        }

        public string LabelText
        {
            set { label = value; }
        }

        public object Value
        {
            get { return Enum.Parse(enumType, list.SelectedValue); }
            // The item is matched by name. For example, a value Weekly selects the item "Weekly",
            // which the getter parses back to Weekly.
            set { list.SelectedValue = value.ToString(); }
        }

        protected override void Render(HtmlTextWriter writer)
        {
            ValueEditorRow.Render(writer, label, attribute, list);
        }
    }
}
