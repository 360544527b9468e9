using System;
using System.Collections;
using System.Reflection;
using Zallavio.SearchEngine.Web.ConfigurationEditor.Web;

namespace Zallavio.SearchEngine.Web.ConfigurationEditor
{
    public static class ValueEditorConvertor
    {
        /// <summary>
        /// Writes the values of the editors (keys: the PropertyInfo of each setting, values: its
        /// IValueEditor, as EditorControl.GetValueEditorSet gives them) into the configuration.
        /// </summary>
        public static void ConvertSetToConfiguration(Hashtable valueEditorSet, Configuration configuration)
        {
            foreach (DictionaryEntry entry in valueEditorSet)
            {
                PropertyInfo property = (PropertyInfo)entry.Key;
                if (!property.CanWrite)
                    throw new InvalidOperationException("The setting " + property.Name + " cannot be changed.");
                property.SetValue(configuration, ((IValueEditor)entry.Value).Value, null);
            }
        }
    }
}
