using Zallavio.SearchEngine.Index;

namespace Zallavio.SearchEngine.Admin
{
	/// <summary>
	/// Holds the state of an index build, shared between requests.
	/// </summary>
	public class BuildStatus
	{
		/// <summary>
		/// One instance is kept in Application state and shared by every session, and the build
		/// thread writes to it while page requests read it.
		/// </summary>
		private volatile bool buildStarted;
		private volatile bool buildFinished;
		private DocumentIndex docIndex;
		private volatile string exception;

		public bool Started
		{
			get { return buildStarted; }
		}

		public bool Finished
		{
			get { return buildFinished; }
			set { buildFinished = value; }
		}

		public DocumentIndex DocIndex
		{
			get { return docIndex; }
			set { docIndex = value; }
		}

		public string Exception
		{
			get { return exception; }
		}

		public BuildStatus()
		{
			buildStarted = false;
			buildFinished = false;
			docIndex = null;
			exception = null;
		}

		/// <summary>
		/// Marks the build as running and clears any earlier error.
		/// </summary>
		public void Start()
		{
			buildStarted = true;
			buildFinished = false;
			exception = null;
		}

		/// <summary>
		/// Marks the build as done, recording an error message.
		/// </summary>
		public void Finish(string exception)
		{
			// A failed build ends in the same state as a successful one; only Exception differs.
			// Started is cleared last, so a page that sees the build stopped sees it finished.
			this.exception = exception;
			buildFinished = true;
			buildStarted = false;
		}

		/// <summary>
		/// Marks the build as done.
		/// </summary>
		public void Finish()
		{
			buildFinished = true;
			buildStarted = false;
		}
	}
}
