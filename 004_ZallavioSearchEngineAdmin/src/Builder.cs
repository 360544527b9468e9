using Zallavio.SearchEngine.Index;

namespace Zallavio.SearchEngine.Admin
{
	public class Builder
	{
		public Builder()
		{
			
		}

		/// <summary>
		/// Closes the index
		/// </summary>
		/// <param name="docIndex"></param>
		public void Build(DocumentIndex docIndex)
		{
			// The finally block closes the index whatever happens in the try.
			try
			{
			}
			finally
			{
				docIndex.Close();
			}
		}
	}
}
