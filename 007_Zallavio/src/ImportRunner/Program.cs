using System;
using Zallavio.SearchEngine;
using Zallavio.SearchEngine.Web.IndexManagerTool2.Content.Publish.Republisher;

namespace ImportRunner
{
    /// <summary>
    /// Imports the address given into the index directory given and optimizes the index; the log
    /// goes to the Logger's file in the index directory.
    /// Usage: ImportRunner.exe &lt;index directory&gt; &lt;address&gt;
    /// </summary>
    static class Program
    {
        static void Main(string[] args)
        {
            Logger logger = new Logger(false, true, new Configuration { IndexDirectory = args[0] });
            Console.WriteLine(new Importer(args[0], logger).Import(args[1]).Message);
        }
    }
}
