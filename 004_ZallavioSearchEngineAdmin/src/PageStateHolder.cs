/*
 * Holds one of four page states, set by the constructor and publicly writable.
 */
namespace Zallavio.SearchEngine.Admin
{
	public class PageStateHolder
	{
		public enum PageStates { InitialLoad, ReloadRunning, ReloadFinishing, ReloadFinished };
		public PageStates State;

		public PageStateHolder(PageStates state)
		{
			State = state;
		}
	}

}
