/*
 * Adapts the framework's assembly-embedded ResourceManager to the IResMan lookup contract.
 */
using System.Resources;
using System.Reflection;

internal class CResourceManager : ResourceManager, IResMan
{
    public CResourceManager(string name, Assembly a)
		: base(name, a)
	{}
}
