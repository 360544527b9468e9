using System.Drawing;

namespace Zallavio.SearchEngine.Web.Properties
{
    /// <summary>
    /// The tool's images. The pictures themselves are not in the project: these are blank
    /// placeholders of the same use.
    /// </summary>
    internal static class Resources
    {
        internal static Image Locations_Main
        {
            get { return new Bitmap(128, 128); }
        }

        internal static Image Locations_Small
        {
            get { return new Bitmap(16, 16); }
        }
    }
}
