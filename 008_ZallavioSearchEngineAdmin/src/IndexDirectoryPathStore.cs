using System;
using System.IO;
using System.Collections;
using System.Web.UI;

namespace Zallavio.SearchEngine.Admin
{
	/// <summary>
	/// Save and lookup to file, the list of files previously selected, for setting
	/// the IndexDirectoryChooser control.
	/// </summary>
	public class IndexDirectoryPathStore
	{
		/// <summary>
		/// Keeps one path per line in a file at the application root.
		/// </summary>
		private System.Web.UI.Page page;
		private string fileName = "~/IndexDirectoryPathStore.txt";
		private bool canStore = true;

		public IndexDirectoryPathStore(System.Web.UI.Page page)
		{
			this.page = page;
		}

		public bool CanStore
		{
			get{return canStore;}
		}

		public string[] GetPaths()
		{
			ArrayList paths= new ArrayList();
			try{
				using (StreamReader sr = new StreamReader(page.MapPath(fileName)))
				{
					string line;
					while ((line = sr.ReadLine()) != null) 
					{
                        // Lines holding script or closing tags are skipped, so they never reach
                        // the chooser.
                        if (line.IndexOf("<script")==-1 && line.IndexOf("</")==-1){
						    paths.Add(line);
                        }
					}
				}
			}
			catch(Exception){
				// Any failure, including a missing file on first use, turns storing off. Paths
				// read before the failure are still returned.
				canStore = false;
			}
			return (string[])paths.ToArray(typeof(string));
		}

		public void AddPath(string path)
		{
			try{
				string[] previousPaths = GetPaths();
				// The comparison ignores case.
				foreach (string previous in previousPaths)
					if (previous.ToLower()==path.ToLower())
						return; //if path is already in file, don't need to save (& can't)

				// true opens the file for appending.
				using (StreamWriter sw = new StreamWriter(page.MapPath(fileName), true))
				{
					sw.WriteLine(path);
				}
			}
			catch(Exception){
				canStore = false;
			}
		}

		
	}
}
