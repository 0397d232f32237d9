// Stand-in for the CriticalPath plug-in namespace: src imports it but uses nothing from it, so it holds
// one empty type to exist in metadata.
namespace CriticalPath
{
	internal static class Namespace
	{
	}
}
