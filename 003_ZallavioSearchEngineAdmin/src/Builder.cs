using System.Runtime.Serialization.Formatters.Binary;
using Zallavio.SearchEngine.Index;
using Zallavio.SearchEngine.Documents;

namespace Zallavio.SearchEngine.Admin
{
	/// <summary>
	/// Manages <see cref="DocumentIndex" /> objects.
	/// </summary>
	public class Builder
	{
		/// <summary>
		/// Creates index and does all required clean up.
		/// </summary>
		/// <param name="docIndex">the index ready to be built</param>
		public void Build(DocumentIndex docIndex)
		{
			// Close runs even when Open or Build throws, so a failed build releases the index.
			try
			{
				docIndex.Open();
				docIndex.Build();
			}
			finally
			{
				docIndex.Close();
			}
		}
	}
}
