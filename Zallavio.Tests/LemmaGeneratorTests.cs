/*
 * Checks a lemma lookup over an encoded word file and the stream that decodes such files.
 * WriteLemmaFile stores text with every UTF-8 byte raised by 50, and the tests expect
 * FileResourceManager to find each "word:lemma" pair in it while skipping the first line and lines
 * with no colon. A missing file for the language must raise an ApplicationException. The last test
 * compares the stream's Read and ReadByte over all 256 byte values.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

namespace Zallavio.Tests
{
    public class LemmaGeneratorTests
    {
        static string WriteLemmaFile(string folder, string language, string text)
        {
            string path = Path.Combine(folder, language + ".lemmas");
            // Adding 50 wraps around past 255 in the byte cast, for example 233 becomes 27, so the
            // accented word also covers the wrap-around.
            File.WriteAllBytes(path, Encoding.UTF8.GetBytes(text).Select(b => (byte)(b + 50)).ToArray());
            return path;
        }

        [Fact]
        public void FileResourceManagerLooksUpWordsOfTheEncodedFile()
        {
            string folder = Repo.NewTempDir();
            WriteLemmaFile(folder, "en", "header:line\nmice:mouse\nrunning:run\nno pair here\ncafés:café\n");
            var manager = new FileResourceManager(folder, "en");
            Assert.Equal("mouse", manager.GetString("mice"));
            Assert.Equal("café", manager.GetString("cafés"));
            // The first line is expected to be skipped as a header, so its key is not found.
            Assert.Null(manager.GetString("header"));
            Assert.Null(manager.GetString("geese"));
        }

        [Fact]
        public void FileResourceManagerReportsAMissingFile()
        {
            var ex = Assert.Throws<ApplicationException>(() => new FileResourceManager(Repo.NewTempDir(), "xx"));
            Assert.Contains("could not be found", ex.Message);
        }

        [Fact]
        public void ReadByteDecodesAsReadDoes()
        {
            string path = Path.Combine(Repo.NewTempDir(), "bytes");
            // All 256 values cover every stored byte, including the ones whose decoding wraps
            // around.
            byte[] stored = Enumerable.Range(0, 256).Select(i => (byte)i).ToArray();
            File.WriteAllBytes(path, stored);
            byte[] read = new byte[256];
            using (var s = new Zallavio.Text.LemmaGenerator.DecodedFileStream(path, FileMode.Open, FileAccess.Read))
                Assert.Equal(256, s.Read(read, 0, 256));
            using (var s = new Zallavio.Text.LemmaGenerator.DecodedFileStream(path, FileMode.Open, FileAccess.Read))
            {
                for (int i = 0; i < 256; i++)
                    Assert.Equal(read[i], s.ReadByte());
                // At the end ReadByte must return -1, which no decoded byte value (0 to 255) can
                // equal.
                Assert.Equal(-1, s.ReadByte());
            }
        }
    }
}
