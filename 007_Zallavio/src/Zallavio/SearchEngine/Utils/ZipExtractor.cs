using System.Collections;
using System.IO;
using System.IO.Compression;

namespace Zallavio.SearchEngine.Utils
{
    /// <summary>
    /// Reads the files of a zip archive.
    /// </summary>
    public class ZipExtractor
    {
        public delegate bool FileFilter(string fileName);

        private readonly Stream zip;

        /// <summary>
        /// A null stream is an archive with no files.
        /// </summary>
        public ZipExtractor(Stream zip)
        {
            this.zip = zip;
        }

        /// <summary>
        /// Returns the files that pass the filter, unpacked one after another in one stream. For
        /// each it adds a long[2] { start, end } of its bytes in that stream to startPositions and
        /// its path in the archive ('/'-separated) to fileNames.
        /// </summary>
        public Stream ExtractFiles(FileFilter filter, ArrayList startPositions, ArrayList fileNames)
        {
            MemoryStream result = new MemoryStream();
            if (zip != null)
            {
                using (ZipArchive archive = new ZipArchive(zip, ZipArchiveMode.Read))
                {
                    foreach (ZipArchiveEntry entry in archive.Entries)
                    {
                        if (!filter(entry.FullName))
                            continue;
                        long start = result.Length;
                        using (Stream data = entry.Open())
                            data.CopyTo(result);
                        startPositions.Add(new long[] { start, result.Length });
                        fileNames.Add(entry.FullName);
                    }
                }
            }
            result.Position = 0;
            return result;
        }
    }
}
