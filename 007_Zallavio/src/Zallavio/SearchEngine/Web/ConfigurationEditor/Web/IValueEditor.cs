namespace Zallavio.SearchEngine.Web.ConfigurationEditor.Web
{
    /// <summary>
    /// An editor of one value, shown as a table row with its label.
    /// </summary>
    public interface IValueEditor
    {
        string LabelText { set; }

        /// <summary>
        /// The value, of the type it was given; reading it throws UnableToParseException when
        /// the typed text is not of that type.
        /// </summary>
        object Value { get; set; }
    }
}
