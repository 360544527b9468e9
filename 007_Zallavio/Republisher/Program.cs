using Zallavio.SearchEngine.Web.IndexManagerTool2.Content.Publish.Republisher;

namespace Republisher
{
    /// <summary>
    /// Stands in for the republish task's host (a Windows service): runs the task once on the
    /// index directory given on the command line.
    /// </summary>
    static class Program
    {
        static void Main(string[] args)
        {
            new RepublishTask().Run(args[0]);
        }
    }
}
