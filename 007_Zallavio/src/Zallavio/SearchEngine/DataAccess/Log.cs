using System;
using System.IO;

namespace Zallavio.SearchEngine.DataAccess
{
    /// <summary>
    /// The engine's log: log.txt in the index directory.
    /// </summary>
    public static class Log
    {
        internal const string LogFileName = "log.txt";
        private const int DefaultMaxSize = 1000000;
        private static readonly object writeLock = new object();

        /// <summary>
        /// Appends an entry to the log of the configuration's index when its logging is on.
        /// </summary>
        public static void WriteLogEntry(string source, string message, Configuration conf)
        {
            if (conf.Logging)
                WriteLogEntry(source, message, conf.IndexDirectory, DefaultMaxSize);
        }

        /// <summary>
        /// Appends an entry to the log in indexDirectory; a log that has grown past maxSize bytes
        /// is started anew.
        /// </summary>
        public static void WriteLogEntry(string source, string message, string indexDirectory, int maxSize)
        {
            string path = Path.Combine(indexDirectory, LogFileName);
            lock (writeLock)
            {
                if (File.Exists(path) && new FileInfo(path).Length > maxSize)
                    File.Delete(path);
                File.AppendAllText(path, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "\t" + source + "\t" + message + Environment.NewLine);
            }
        }
    }
}
