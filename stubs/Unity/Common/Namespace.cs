// Stand-in for the Common plug-in namespace: src imports it but uses nothing from it, so it holds
// one empty type to exist in metadata.
namespace Common
{
	internal static class Namespace
	{
	}
}
