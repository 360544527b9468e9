/*
 * Loads a resource embedded in the executing assembly, named by the caller under a fixed prefix,
 * into a byte array sized to the stream's length.
 */
using System.IO;
using System.Reflection;

namespace TorbeNor.RapidSpell
{
    public class WordList
    {
        public static byte[] ReadAll(string resourceObjectName)
        {
            byte[] bytes;
            // A missing resource makes GetManifestResourceStream return null, so the BinaryReader
            // constructor throws.
            using (BinaryReader reader = new BinaryReader(Assembly.GetExecutingAssembly().GetManifestResourceStream("RapidSpellMDict.resources." + resourceObjectName)))
            {
                int L = (int)reader.BaseStream.Length;
                bytes = new byte[L];
                reader.Read(bytes, 0, L);
            }
            return bytes;
        }
    }

    public class WordListInfo
    {
    }
}
