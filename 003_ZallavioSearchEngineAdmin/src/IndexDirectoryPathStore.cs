using System;
using System.Collections;
using System.IO;
using System.Web.UI;

namespace Zallavio.SearchEngine.Admin
{
	/// <summary>
	/// Keeps index directory paths one per line in a text file under the application root.
	/// </summary>
	public class IndexDirectoryPathStore
	{
        private Page page;
        string fileName = "~/IndexDirectoryPathStore.txt";
        bool canStore=true;
		public IndexDirectoryPathStore(Page page)
		{
            this.page = page;
		}
        /// <summary>
        /// Indicates whether the application can store path selections on 
        /// the server.  Storing paths relies on writing to text files on the server. 
        /// </summary>
        public bool CanStore
        {
            // This reads true until a read or write fails, and it never goes back to true for the
            // same instance.
            get { return canStore; }
        }
        /// <summary>
        /// Retrieves an array of paths that have been stored using the AddPath method.
        /// </summary>
        public string[] GetPaths()
        {
            // A missing or unreadable file gives an empty array and sets CanStore to false.
            ArrayList allItems = new ArrayList();

            try
            {
                StreamReader sr = new StreamReader(page.MapPath(this.fileName));

                using (sr)
                {
                    string line;
                    while ((line = sr.ReadLine()) != null)
                    {
                        // Lines containing "<script" or "</" are skipped and never returned.
                        if (line.IndexOf("<script") == -1 && line.IndexOf("</") == -1)
                            allItems.Add(line);
                    }
                }
            }
            catch (Exception)
            {
                canStore = false;    
            }
            return (string[])allItems.ToArray(typeof(string));
        }
        /// <summary>
        /// Store a path in a text file on the server.  This will be retreived later
        /// using the GetPaths method.
        /// </summary>
        public void AddPath(string path)
        {
            // Paths are matched without regard to case, so a path already stored in any casing is
            // not written again. The file is opened in append mode.
            try
            {
                string[] paths = this.GetPaths();
                foreach (string s in paths)
                {
                    if (s.ToLower() == path.ToLower())
                        return;
                }
                StreamWriter sw = new StreamWriter(page.MapPath(fileName), true);
                using (sw)
                {
                    sw.WriteLine(path);
                }
            }
            catch (Exception)
            {
                canStore = false;
            }
        }


	}
}
