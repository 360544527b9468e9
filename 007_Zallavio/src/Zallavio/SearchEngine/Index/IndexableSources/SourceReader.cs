/*
 * Turns an indexable source into a stream of DocumentRecords, each handed with its links to a
 * DocumentHandler callback that can end the read by returning false. SourceReader.Create picks the
 * reader from the source type: website types go to WebsiteReader, folder types to FolderReader,
 * and every other type to RowReader. Readers report progress and per-document read failures to the
 * DocumentIndex they were given. LinkBasedImportSampler drives a reader with its own handler to
 * fill a three-column preview table, optionally sending each table change through an invoker
 * delegate.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.Common;
using System.Data.OleDb;
using System.Data.OracleClient;
using System.Data.SqlClient;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using Zallavio.SearchEngine.DataAccess;
using Zallavio.SearchEngine.DataAccess.IndexableSourceRecords;
using Zallavio.SearchEngine.Documents;

namespace Zallavio.SearchEngine.Index.IndexableSources
{
    /// <summary>
    /// Gets one document read from a source with the links found in it; false stops the reading.
    /// </summary>
    internal delegate bool DocumentHandler(DocumentRecord document, ArrayList links);

    /// <summary>
    /// Reads the documents of a source.
    /// </summary>
    internal abstract class SourceReader
    {
        /// <summary>
        /// Its Location and Query fields mean different things for each source type, as each
        /// reader's use of them shows.
        /// </summary>
        protected readonly IndexableSourceRecord record;
        protected readonly DocumentIndex index;

        protected SourceReader(IndexableSourceRecord record, DocumentIndex index)
        {
            this.record = record;
            this.index = index;
        }

        internal abstract void Read(DocumentHandler handler);

        internal static SourceReader Create(IndexableSourceRecord record, DocumentIndex index)
        {
            switch (record.SourceType)
            {
                case SourceType.WebCrawl:
                case SourceType.Web_Spider:
                    return new WebsiteReader(record, index);
                case SourceType.FileSystemDocumentStore:
                case SourceType.VirtualDirectory:
                case SourceType.custom:
                    return new FolderReader(record, index);
                default:
                    // The database, XML and assembly-class types all end up here.
                    return new RowReader(record, index);
            }
        }
    }

    /// <summary>
    /// Reads the files of a folder (Query) as the documents under a virtual directory (Location).
    /// Files that hold NUL bytes are taken for binary and left out.
    /// </summary>
    internal class FolderReader : SourceReader
    {
        internal FolderReader(IndexableSourceRecord record, DocumentIndex index)
            : base(record, index)
        {
        }

        internal override void Read(DocumentHandler handler)
        {
            // A full path keeps root's length equal to the prefix of the paths GetFiles returns,
            // which the relative-path step cuts off.
            string root = Path.GetFullPath(record.Query);
            string[] files;
            try
            {
                files = Directory.GetFiles(root, "*", SearchOption.AllDirectories);
            }
            catch (Exception e)
            {
                // Failing to list the folder ends the whole read; failing to read a single file
                // below only skips that file.
                throw new ReaderException("The folder " + record.Query + " cannot be read: " + e.Message, e);
            }
            // An ordinal sort gives the same file order on every machine, whatever its culture.
            Array.Sort(files, StringComparer.Ordinal);
            // The trailing slash makes file paths resolve beneath the directory rather than
            // replacing its last segment; an absolute Location overrides the localhost base.
            Uri virtualDirectory = new Uri(new Uri("http://localhost/"), record.Location.TrimEnd('/') + "/");
            for (int i = 0; i < files.Length; i++)
            {
                string relative = files[i].Substring(root.Length).TrimStart(Path.DirectorySeparatorChar);
                string[] segments = relative.Split(Path.DirectorySeparatorChar);
                // Escaping each segment separately keeps characters such as '#' or '?' in file
                // names from breaking the address, while the joining '/' stays a path separator.
                for (int s = 0; s < segments.Length; s++)
                    segments[s] = Uri.EscapeDataString(segments[s]);
                Uri uri = new Uri(virtualDirectory, string.Join("/", segments));
                index.ReportProgress(files.Length, uri.AbsoluteUri);
                byte[] bytes;
                try
                {
                    bytes = File.ReadAllBytes(files[i]);
                }
                catch (Exception e)
                {
                    index.OnReaderException(uri, e);
                    continue;
                }
                // Only the first 8000 bytes are searched, so a NUL byte later in a file does not
                // exclude it.
                if (Array.IndexOf(bytes, (byte)0, 0, Math.Min(bytes.Length, 8000)) >= 0)
                    continue;
                DocumentRecord document = new DocumentRecord(uri, false);
                ArrayList links = new ArrayList();
                // Every file is decoded as UTF-8, and invalid byte sequences become replacement
                // characters.
                string text = Encoding.UTF8.GetString(bytes);
                string extension = Path.GetExtension(files[i]).ToLowerInvariant();
                // The extension is lower-cased, so ".HTML" is parsed as a page too.
                if (extension == ".htm" || extension == ".html")
                {
                    HtmlPage.Parse(text, uri, document, links);
                }
                else
                {
                    document.Title = Path.GetFileName(files[i]);
                    document.Text = text;
                }
                if (!handler(document, links))
                    return;
            }
        }
    }

    /// <summary>
    /// Reads the rows of a database query, an XML file or a DataSet class as documents, one a
    /// row: its address comes from the result URL format (or IndexableSourceUri), its title from
    /// the first column and its text from all of them.
    /// </summary>
    internal class RowReader : SourceReader
    {
        internal RowReader(IndexableSourceRecord record, DocumentIndex index)
            : base(record, index)
        {
        }

        /// <summary>
        /// Any failure, including a missing XML table, is rethrown as a ReaderException that names
        /// the source.
        /// </summary>
        private DataTable ReadTable()
        {
            try
            {
                switch (record.SourceType)
                {
                    case SourceType.MSSQL_DB:
                        return Fill(new SqlDataAdapter(record.Query, record.Location));
                    case SourceType.OLE_DB:
                        return Fill(new OleDbDataAdapter(record.Query, record.Location));
                    case SourceType.Oracle_DB:
#pragma warning disable 618 // System.Data.OracleClient is the provider that .NET Framework 4.8 ships
                        return Fill(new OracleDataAdapter(record.Query, record.Location));
#pragma warning restore 618
                    case SourceType.XML:
                        DataSet xml = new DataSet();
                        xml.ReadXml(record.Location);
                        // An empty table name takes the first table; a name the DataSet lacks
                        // makes the indexer return null.
                        DataTable table = record.Query.Length == 0 && xml.Tables.Count > 0 ? xml.Tables[0] : xml.Tables[record.Query];
                        if (table == null)
                            throw new ArgumentException("The file holds no table " + record.Query + ".");
                        return table;
                    default:
                        // The class is loaded with throwOnError set and created through its
                        // parameterless constructor; only its first table is read.
                        Type type = Assembly.LoadFrom(record.Location).GetType(record.Query, true);
                        DataSet rows = (DataSet)Activator.CreateInstance(type);
                        return rows.Tables[0];
                }
            }
            catch (Exception e)
            {
                throw new ReaderException("The source " + record + " cannot be read: " + e.Message, e);
            }
        }

        /// <summary>
        /// Disposing the adapter after Fill releases it, and Fill opens and closes the connection
        /// itself.
        /// </summary>
        private static DataTable Fill(DbDataAdapter adapter)
        {
            using (adapter)
            {
                DataTable table = new DataTable();
                adapter.Fill(table);
                return table;
            }
        }

        internal override void Read(DocumentHandler handler)
        {
            DataTable table = ReadTable();
            // With no unique field set, the first column serves as the key; a table with no
            // columns throws here.
            string unique = record.UniqueColumn.Length > 0 ? record.UniqueColumn : table.Columns[0].ColumnName;
            if (!table.Columns.Contains(unique))
                throw new ReaderException("The unique field " + unique + " is not a column of " + record + ".", null);
            for (int i = 0; i < table.Rows.Count; i++)
            {
                DataRow row = table.Rows[i];
                // A DBNull key converts to "".
                string key = Convert.ToString(row[unique], CultureInfo.InvariantCulture);
                Uri uri = record.ResultURL.Length > 0
                    ? new Uri(string.Format(record.ResultURL, Uri.EscapeDataString(key), unique, record.ID))
                    : IndexableSourceUri.Create(record.ID, key);
                index.ReportProgress(table.Rows.Count, uri.AbsoluteUri);
                DocumentRecord document = new DocumentRecord(uri, false);
                // The title comes from the first column even when the key is another column.
                document.Title = Convert.ToString(row[0], CultureInfo.InvariantCulture);
                StringBuilder text = new StringBuilder();
                // The text joins every column, including the title and the key.
                foreach (object value in row.ItemArray)
                    text.Append(Convert.ToString(value, CultureInfo.InvariantCulture)).Append(' ');
                document.Text = text.ToString().Trim();
                if (!handler(document, new ArrayList()))
                    return;
            }
        }
    }

    /// <summary>
    /// Holds the delegate through which a sample is added to its table (for a table that is
    /// shown on another thread's window), and takes the samples.
    /// </summary>
    public class LinkBasedImportSampler
    {
        public delegate object InvokeMethod(Delegate method, params object[] args);

        /// <summary>
        /// Resets the first table, or a new "Sample" table, to the columns Uri, Title and Text, and
        /// then reads at most maxRows documents into it; a maxRows of zero or less leaves it with
        /// columns only.
        /// </summary>
        internal static void Sample(SourceReader reader, DataSet target, int maxRows, InvokeMethod invoker, DocumentIndex index)
        {
            DataTable table = target.Tables.Count > 0 ? target.Tables[0] : target.Tables.Add("Sample");
            Run(invoker, delegate
            {
                table.Rows.Clear();
                table.Columns.Clear();
                table.Columns.Add("Uri");
                table.Columns.Add("Title");
                table.Columns.Add("Text");
            });
            index.OnSampleColumnsFinalized();
            if (maxRows <= 0)
                return;
            int rows = 0;
            reader.Read(delegate(DocumentRecord document, ArrayList links)
            {
                Run(invoker, delegate { table.Rows.Add(document.Uri.AbsoluteUri, document.Title, document.Text); });
                rows++;
                // Returning false ends the read: with maxRows 2, the first row returns true and
                // the second returns false, as does any row where the index asks to stop.
                return rows < maxRows && !index.ShouldStop();
            });
        }

        /// <summary>
        /// With no invoker the action runs on the calling thread; otherwise it is passed to the
        /// invoker with no arguments, and the invoker's return value is ignored.
        /// </summary>
        private static void Run(InvokeMethod invoker, Action action)
        {
            if (invoker == null)
                action();
            else
                invoker(action);
        }
    }
}
