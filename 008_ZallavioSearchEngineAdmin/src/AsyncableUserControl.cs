/*
 * Contract for a user control running a RunnableProcesses job, with enable, start, end, error and
 * progress hooks plus view-state storage.
 */
namespace Zallavio.SearchEngine.Admin{
	/// <summary>
	/// Summary description for AsyncableUserControl.
	/// </summary>
	public interface AsyncableUserControl
	{
		void Disable();
		void Enable();
		void OnProcessStart();
		void OnProcessEnd();
		void OnError(string message);
		string Progress{set;}
		void RestoreControlViewState();
		void StoreControlViewState();
		void DoProcess(RunnableProcesses proc);
	}
}
