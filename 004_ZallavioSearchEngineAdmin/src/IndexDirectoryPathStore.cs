/*
 * Keeps a list of index directory paths in a text file in the application root, one per line.
 * Reading skips lines containing <script or </. Adding skips a path already present, ignoring
 * case. Any exception while reading or writing sets CanStore to false instead of propagating.
 */
using System;
using System.IO;
using System.Collections;
using System.Web.UI;

namespace Zallavio.SearchEngine.Admin
{
	public class IndexDirectoryPathStore
	{
		string fileName = "~/IndexDirectoryPathStore.txt";
		bool canStore = true;
		Page page;

		public IndexDirectoryPathStore(Page page)
		{
			this.page = page;
		}

		public bool CanStore
		{
			get
			{
				return canStore;
			}
		}

		public string[] GetPaths()
		{
			ArrayList paths = new ArrayList();
			try
			{
				using (StreamReader streamReader = new StreamReader( page.MapPath(fileName)))
				{
					string line = streamReader.ReadLine(); 					
					while (line != null)
					{
						if (line.IndexOf("<script") == -1 && line.IndexOf("</") == -1)
							paths.Add(line);					
						line = streamReader.ReadLine();					
					}
				}
			}
			catch(Exception)
			{
				canStore = false;
			}
			// When the file cannot be read, the result is whatever was read before the failure,
			// possibly an empty array.
			return (string[])paths.ToArray( typeof(string) );
		}

		public void AddPath(string path)
		{
			try{
				string[] existingPaths = this.GetPaths();
				foreach(string existing in existingPaths)
				{
					if(existing.ToLower() == path.ToLower())
						return;
				}
				// The second argument opens the file for appending, so existing paths are kept.
				using (StreamWriter sw = new StreamWriter (page.MapPath(fileName), true))
				{				    
					sw.WriteLine(path);				
				}
			}
			catch(Exception)
			{
				canStore = false;
			}
		}
	}
}
