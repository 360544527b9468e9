/*
 * Shows a string or numeric setting in a one-line text box and converts the text back to the type
 * of the last value it was given.
 */
using System;
using System.Globalization;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Zallavio.SearchEngine.Web.ConfigurationEditor.Web
{
    /// <summary>
    /// Edits a text or a number in a text box (a password box for password settings).
    /// </summary>
    public class TextValueEditor : Control, IValueEditor, INamingContainer
    {
        private readonly ConfigurationPropertyAttribute attribute;
        private readonly TextBox textBox = new TextBox();
        private string label;
        /// <summary>
        /// Stays string until Value is set; the setter replaces it with the runtime type of the
        /// value.
        /// </summary>
        private Type valueType = typeof(string);

        public TextValueEditor(ConfigurationPropertyAttribute attribute)
        {
            this.attribute = attribute;
            label = attribute.Label;
            textBox.ID = "Value";
            textBox.Columns = 50;
            if (attribute.IsPassword)
                textBox.TextMode = TextBoxMode.Password;
            Controls.Add(textBox);
        }

        /// <summary>
        /// Strings and numbers.
        /// </summary>
        public static bool IsEditorForType(Type type)
        {
            TypeCode code = Type.GetTypeCode(type);
            // TypeCodes from SByte to Decimal cover the integer and floating types plus decimal;
            // bool, char and DateTime fall outside. Enums are excluded because their TypeCode is
            // that of the underlying integer.
            return !type.IsEnum && (code == TypeCode.String || (code >= TypeCode.SByte && code <= TypeCode.Decimal));
        }

        public string LabelText
        {
            set { label = value; }
        }

        public object Value
        {
            get
            {
                try
                {
                    // The invariant culture keeps "1.5" meaning one and a half on any server. For
                    // example, after 30 (int) is set, "3x" gives a FormatException and
                    // "99999999999" an OverflowException; both become UnableToParseException, and
                    // other exceptions pass through.
                    return Convert.ChangeType(textBox.Text, valueType, CultureInfo.InvariantCulture);
                }
                catch (Exception e) when (e is FormatException || e is OverflowException)
                {
                    throw new UnableToParseException("'" + textBox.Text + "' is not a valid " + valueType.Name + " value for " + label + ".");
                }
            }
            set
            {
                valueType = value == null ? typeof(string) : value.GetType();
                textBox.Text = Convert.ToString(value, CultureInfo.InvariantCulture);
            }
        }

        protected override void Render(HtmlTextWriter writer)
        {
            ValueEditorRow.Render(writer, label, attribute, textBox);
        }
    }
}
