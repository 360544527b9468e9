/*
 * Lists five states: indexed, uploaded, unknown, failed index, failed upload.
 */
namespace Zallavio.SearchEngine.Web.IndexManagerTool2.Content.Publish.Republisher
{
    public enum State
    {
        Indexed,
        Uploaded,
        Unknown,
        FailedIndex,
        FailedUpload
    }
}
