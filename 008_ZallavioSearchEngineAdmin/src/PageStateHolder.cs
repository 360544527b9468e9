/*
 * Wraps a mutable PageStates value: an initial load and three reload stages.
 */
namespace Zallavio.SearchEngine.Admin
{
    public class PageStateHolder
    {
        public enum PageStates
        {
            InitialLoad,
            ReloadRunning,
            ReloadFinishing,
            ReloadFinished
        };

        public PageStates State;

        public PageStateHolder(PageStates state)
        {
            State = state;
        }
    }
}
