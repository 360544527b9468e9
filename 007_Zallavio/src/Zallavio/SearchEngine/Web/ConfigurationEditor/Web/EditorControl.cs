/*
 * For each Configuration property marked with ConfigurationPropertyAttribute, builds a value
 * editor chosen by the property's type. It keeps that editor in a table keyed by the PropertyInfo
 * and fills it from the given configuration. ValueEditorConvertor later reads the same table
 * through GetValueEditorSet to write the edited values back. Render wraps the children's output in
 * one HTML table.
 */
using System;
using System.Collections;
using System.Reflection;
using System.Web.UI;

namespace Zallavio.SearchEngine.Web.ConfigurationEditor.Web
{
    /// <summary>
    /// Edits every setting of a Configuration (the properties marked with
    /// ConfigurationPropertyAttribute), one value editor each, as a table.
    /// </summary>
    public class EditorControl : Control, INamingContainer
    {
        private readonly Hashtable valueEditorSet = new Hashtable();

        public EditorControl(Configuration configuration)
        {
            foreach (PropertyInfo property in typeof(Configuration).GetProperties())
            {
                // Inherited attributes count too, but only the first one found is used.
                object[] attributes = property.GetCustomAttributes(typeof(ConfigurationPropertyAttribute), true);
                if (attributes.Length == 0)
                    continue;
                Control editor = CreateEditor(property, (ConfigurationPropertyAttribute)attributes[0]);
                // The property name becomes the control ID, so each editor's inner "Value" control
                // gets its own name in the form.
                editor.ID = property.Name;
                valueEditorSet[property] = editor;
                Controls.Add(editor);
            }
            // Must run after the loop, because the setter fills only the editors already in the
            // table.
            Configuration = configuration;
        }

        private static Control CreateEditor(PropertyInfo property, ConfigurationPropertyAttribute attribute)
        {
            Type type = property.PropertyType;
            // The text editor is tried first and rejects enums itself, so an enum falls through to
            // EnumValueEditor. Any other type, such as DateTime, reaches the throw below and stops
            // the whole control from being built.
            if (TextValueEditor.IsEditorForType(type))
                return new TextValueEditor(attribute);
            if (BooleanValueEditor.IsEditorForType(type))
                return new BooleanValueEditor(attribute);
            if (ListValueEditor.IsEditorForType(type))
                return new ListValueEditor(attribute);
            if (HashtableValueEditor.IsEditorForType(type))
                return new HashtableValueEditor(attribute);
            if (EnumValueEditor.IsEditorForType(type))
                return new EnumValueEditor(Enum.GetNames(type), type, attribute);
            throw new InvalidOperationException("The setting " + property.Name + " is of a type that has no editor: " + type + ".");
        }

        /// <summary>
        /// Shows the settings of the given configuration in the editors.
        /// </summary>
        public Configuration Configuration
        {
            set
            {
                foreach (DictionaryEntry entry in valueEditorSet)
                    ((IValueEditor)entry.Value).Value = ((PropertyInfo)entry.Key).GetValue(value, null);
            }
        }

        /// <summary>
        /// Keys: the PropertyInfo of each setting; values: its IValueEditor.
        /// </summary>
        public Hashtable GetValueEditorSet()
        {
            return valueEditorSet;
        }

        protected override void Render(HtmlTextWriter writer)
        {
            writer.Write("<table class=\"configurationeditor\">");
            RenderChildren(writer);
            writer.Write("</table>");
        }
    }
}
