/*
 * Checks that a TextValueEditor for a property named Port, once given the int 25, parses its text
 * box back into Int32, throwing UnableToParseException with a message naming the text, the type
 * and the property when the text does not parse.
 */
using System.Web.UI.WebControls;
using Zallavio.SearchEngine.Web.ConfigurationEditor;
using Zallavio.SearchEngine.Web.ConfigurationEditor.Web;
using Xunit;

namespace Zallavio.Tests
{
    public class CoreWebControlsTests
    {
        [Fact]
        public void ATextEditorRefusesTextThatIsNotOfItsValuesType()
        {
            var editor = new TextValueEditor(new ConfigurationPropertyAttribute("Port", 25, "", ConfigurationPropertyAttribute.DataType.String, null, null, null, null));
            editor.Value = 25;
            var box = (TextBox)editor.FindControl("Value");
            box.Text = "twenty";
            var refused = Assert.Throws<UnableToParseException>(() => editor.Value);
            Assert.Equal("'twenty' is not a valid Int32 value for Port.", refused.Message);
            box.Text = "26";
            Assert.Equal(26, editor.Value);
        }
    }
}
