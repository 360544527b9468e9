/*
 * Tracks one build's state. Start sets Started and clears both Finished and any earlier error
 * text. Either Finish overload clears Started and sets Finished, but only Finish(string) replaces
 * Exception. DocIndex carries the index being worked on.
 */
using System;
using Zallavio.SearchEngine.Index;

namespace Zallavio.SearchEngine.Admin
{
	/// <summary>
	/// Holds status information used during a build clean or optimize
	/// </summary>
	public class BuildStatus
	{
		bool buildStarted, buildFinished;
		DocumentIndex docIndex;
		string exception;

		public bool Started 
		{
			get
			{
				return buildStarted;
			}
		}

		public bool Finished
		{ 
			get
			{
				return buildFinished;
			} 
			set 
			{ 
				buildFinished = value;
			}
		}

		public DocumentIndex DocIndex
		{
			get
			{
				return docIndex;
			}
			set
			{ 
				docIndex = value ;
			}
		}

		public string Exception
		{
			get
			{
				return exception;
			}
		}

		public BuildStatus()
		{
			this.buildStarted = false;
			this.buildFinished = false;
			this.docIndex = null;
			this.exception = null;
		}

		public void Start()
		{
			buildStarted = true;
			buildFinished = false;
			exception = null;
		}

		public void Finish(string exception)
		{
			buildStarted = false;
			buildFinished = true;
			this.exception = exception;
		}

		public void Finish()
		{
			buildStarted = false;
			buildFinished = true;
		}

	}
}
