/*
 * Declares a contract for controls that run an import, update or delete process, with enable,
 * progress, error and view-state hooks.
 */
namespace Zallavio.SearchEngine.Admin
{
    public interface AsyncableUserControl
    {
        void Disable();
        void Enable();
        void OnProcessStart();
        void OnProcessEnd();

        void OnError(string message);

        void DoProcess(RunnableProcesses proc);

        /// <summary>
        /// Write-only: callers can push progress text, but cannot read it back.
        /// </summary>
        string Progress { set; }

        void RestoreControlViewState();
        void StoreControlViewState();
    }

    public enum RunnableProcesses
    {
        Import,
        Update,
        Delete
    }
}
