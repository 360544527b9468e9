using System;

namespace Zallavio.SearchEngine.Web.ConfigurationEditor
{
    /// <summary>
    /// Marks a setting of Configuration that the configuration editor shows and
    /// ConfigurationManager saves, with its label and description.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class ConfigurationPropertyAttribute : Attribute
    {
        public enum DataType
        {
            String,
            StringList
        }

        public ConfigurationPropertyAttribute(string label, object defaultValue, string description, DataType dataType, object minimum, object maximum, object choices, Type elementType)
        {
            Label = label;
            Description = description;
        }

        internal string Label { get; private set; }
        internal string Description { get; private set; }

        /// <summary>
        /// The editor shows the value hidden and empty, and keeps it when left empty.
        /// </summary>
        public bool IsPassword { get; set; }
    }
}
