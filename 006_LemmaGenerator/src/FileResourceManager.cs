/*
 * Reads a language's lemma file once, in the constructor, into an in-memory table, then answers
 * IResMan lookups from that table.
 */
using System;
using System.Text;
using System.IO;

using System.Collections;

internal class FileResourceManager:IResMan
{
	string extFolder="";
	string lang="";
	string fileToOpen="";
	string header="";
	private Hashtable lemmas = new Hashtable(50000);

	public FileResourceManager( string extFolder, string language)
	{
		this.extFolder = extFolder;
		this.lang = language;
		this.fileToOpen = Path.Combine(extFolder, language + ".lemmas");

        // The missing-file check runs before the try, so this exception is not wrapped by the
        // catch below.
        if (!File.Exists(fileToOpen))
        {
            throw new ApplicationException("Lemma file for " + language + " could not be found, please ensure it is located in the current 'index directory'.");
        }
        try
        {
            using (StreamReader sr = new StreamReader(new Zallavio.Text.LemmaGenerator.DecodedFileStream(fileToOpen, FileMode.Open, FileAccess.Read), System.Text.Encoding.UTF8))
            {
                // The first line is stored as the header and never parsed as an entry.
                header = sr.ReadLine();
                string current;
                while ((current = sr.ReadLine()) != null)
                {
                    // Splits at the first colon only, so "a:b:c" gives key "a" and value "b:c".
                    // Lines with no colon are skipped, and a repeated key keeps its last value.
                    int colon = current.IndexOf(':');
                    if (colon > -1)
                        lemmas[current.Substring(0, colon)] = current.Substring(colon + 1);
                }
            }
        }
        catch (Exception ex)
        {
            throw new ApplicationException("Lemma file for " + language + " could not be read, please ensure it is located in the current 'index directory': "+ex.Message, ex);
        }
}
	public string GetString(string name)
	{
      // Returns null for an unknown key.
      return lemmas[name] as string;
	}
}
