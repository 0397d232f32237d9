// Stand-in for the UGameTools plug-in namespace: src imports it but uses nothing from it, so it holds
// one empty type to exist in metadata.
namespace UGameTools
{
	internal static class Namespace
	{
	}
}
