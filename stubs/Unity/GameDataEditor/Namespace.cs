// Stand-in for the GameDataEditor plug-in namespace: src imports it but uses nothing from it, so it holds
// one empty type to exist in metadata.
namespace GameDataEditor
{
	internal static class Namespace
	{
	}
}
