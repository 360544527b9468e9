using System.IO;
using Zallavio.SearchEngine.Index;

namespace Zallavio.SearchEngine.DataAccess
{
    /// <summary>
    /// Checks and converts the format of an index directory. The format is kept in State.xml; an
    /// index with documents but no format there was made before the 2010 format.
    /// </summary>
    public static class IndexConvertor
    {
        public static bool IsIndexFormatCurrent(string indexDir)
        {
            if (!Directory.Exists(indexDir))
                throw new DirectoryNotFoundException("The index directory " + indexDir + " does not exist.");
            return State.Load(indexDir).Format == State.CurrentFormat || !File.Exists(Path.Combine(indexDir, DocumentStore.FileName));
        }

        /// <summary>
        /// Writes the index in the 2010 format, in place.
        /// </summary>
        public static void Convertv2010(string indexDir)
        {
            Configuration conf = new Configuration { IndexDirectory = indexDir };
            XmlDataAccess dataAccess = new XmlDataAccess(conf);
            new DocumentStore(indexDir, dataAccess.XmlLocationTable, dataAccess.XmlContentTable, dataAccess.XmlSecurityGroupTable).Save();
            State state = State.Load(indexDir);
            state.Format = State.CurrentFormat;
            state.Save(indexDir);
        }
    }
}
