/*
 * Tokenizer splits text into lower-cased runs of letters and digits. Slice holds an inverted index
 * in memory: each word outside the stop list maps to the positions of the documents holding it,
 * with a summed weight. Write and Read store it as a binary file that starts with a signature
 * string. ReadLive loads each slice named in a manifest of the index directory, one file name per
 * line. Document numbers in postings are positions in Documents, so they only mean something
 * within their own slice.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Zallavio.SearchEngine.Index
{
    /// <summary>
    /// Splits text into the words that are indexed and searched for.
    /// </summary>
    internal static class Tokenizer
    {
        /// <summary>
        /// Words too common to index or search for.
        /// </summary>
        internal static readonly HashSet<string> StopWords = new HashSet<string>(new string[] {
            "a", "an", "and", "are", "as", "at", "be", "but", "by", "for", "from", "has", "have", "he",
            "her", "his", "i", "if", "in", "into", "is", "it", "its", "of", "on", "or", "she", "so",
            "that", "the", "their", "then", "there", "these", "they", "this", "to", "was", "we", "were",
            "which", "will", "with", "you" });

        internal static IEnumerable<string> Words(string text)
        {
            StringBuilder word = new StringBuilder();
            // The trailing space flushes the last word, and a null text yields no words. Example:
            // "Hello, World2!" gives "hello" and "world2", and "don't" gives "don" and "t".
            foreach (char c in (text ?? "") + " ")
            {
                if (char.IsLetterOrDigit(c))
                {
                    // Lower-casing makes the stop-word test and word lookups case-independent.
                    word.Append(char.ToLowerInvariant(c));
                }
                else if (word.Length > 0)
                {
                    yield return word.ToString();
                    word.Length = 0;
                }
            }
        }
    }

    /// <summary>
    /// One document as a slice holds it.
    /// </summary>
    internal class SliceDocument
    {
        internal string Uri;
        internal string Title;
        internal string Description;
        internal string Text;
    }

    /// <summary>
    /// A slice file (&lt;n&gt;.cfs) of the searchable index: its documents and, for each word,
    /// the documents holding it with a weight. The manifest "slices" lists the live slice files.
    /// </summary>
    internal class Slice
    {
        internal const string ManifestName = "slices";
        internal const string Extension = ".cfs";
        private const string Signature = "ZallavioSlice1";
        internal readonly List<SliceDocument> Documents = new List<SliceDocument>();
        internal readonly Dictionary<string, Dictionary<int, int>> Words = new Dictionary<string, Dictionary<int, int>>();

        /// <summary>
        /// Adds a document and indexes its words; the title's words weigh three times. Returns
        /// the number of word occurrences indexed.
        /// </summary>
        internal int Add(SliceDocument document)
        {
            // The new document's number is its position in Documents.
            int index = Documents.Count;
            Documents.Add(document);
            // Example: a word once in the title and twice in the text gets weight 3 + 1 + 1 = 5.
            // The count is of occurrences, not of weight.
            return AddWords(document.Title, index, 3) + AddWords(document.Text, index, 1);
        }

        private int AddWords(string text, int document, int weight)
        {
            int count = 0;
            foreach (string word in Tokenizer.Words(text))
            {
                if (Tokenizer.StopWords.Contains(word))
                    continue;
                Dictionary<int, int> postings;
                if (!Words.TryGetValue(word, out postings))
                    Words[word] = postings = new Dictionary<int, int>();
                int weights;
                // Leaves 0 when the document has no posting yet.
                postings.TryGetValue(document, out weights);
                postings[document] = weights + weight;
                count++;
            }
            return count;
        }

        internal void Write(string path)
        {
            // Order: signature, document count, four strings per document, word count, then each
            // word with its posting count and (document, weight) pairs; Read must follow it
            // exactly. BinaryWriter.Write throws on a null string, so all four document fields
            // must be set.
            using (BinaryWriter w = new BinaryWriter(File.Create(path), Encoding.UTF8))
            {
                w.Write(Signature);
                w.Write(Documents.Count);
                foreach (SliceDocument d in Documents)
                {
                    w.Write(d.Uri);
                    w.Write(d.Title);
                    w.Write(d.Description);
                    w.Write(d.Text);
                }
                w.Write(Words.Count);
                foreach (KeyValuePair<string, Dictionary<int, int>> word in Words)
                {
                    w.Write(word.Key);
                    w.Write(word.Value.Count);
                    foreach (KeyValuePair<int, int> posting in word.Value)
                    {
                        w.Write(posting.Key);
                        w.Write(posting.Value);
                    }
                }
            }
        }

        internal static Slice Read(string path)
        {
            Slice slice = new Slice();
            using (BinaryReader r = new BinaryReader(File.OpenRead(path), Encoding.UTF8))
            {
                if (r.ReadString() != Signature)
                    throw new InvalidDataException(path + " is not a slice file.");
                // The count is read once, as the loop starts.
                for (int i = r.ReadInt32(); i > 0; i--)
                    slice.Documents.Add(new SliceDocument { Uri = r.ReadString(), Title = r.ReadString(), Description = r.ReadString(), Text = r.ReadString() });
                for (int i = r.ReadInt32(); i > 0; i--)
                {
                    string word = r.ReadString();
                    Dictionary<int, int> postings = new Dictionary<int, int>();
                    for (int j = r.ReadInt32(); j > 0; j--)
                        postings.Add(r.ReadInt32(), r.ReadInt32());
                    slice.Words.Add(word, postings);
                }
            }
            return slice;
        }

        /// <summary>
        /// The slices that the manifest of the index directory lists; none when there is none.
        /// </summary>
        internal static List<Slice> ReadLive(string indexDirectory)
        {
            List<Slice> slices = new List<Slice>();
            // A missing manifest yields no slices; a listed file that is missing or lacks the
            // signature throws. Lines are trimmed, blank ones skipped, and names resolve against
            // the index directory.
            string manifest = Path.Combine(indexDirectory, ManifestName);
            if (File.Exists(manifest))
            {
                foreach (string name in File.ReadAllLines(manifest))
                {
                    if (name.Trim().Length > 0)
                        slices.Add(Read(Path.Combine(indexDirectory, name.Trim())));
                }
            }
            return slices;
        }
    }
}
