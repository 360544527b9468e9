/*
 * Names the three process kinds AsyncableUserControl.DoProcess accepts.
 */
namespace Zallavio.SearchEngine.Admin{
	public enum RunnableProcesses{
		Import,
		Update,
		Delete	
	}
}
