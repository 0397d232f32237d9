// Stand-in for UnityEngine.Rendering: src imports the namespace but uses nothing from it.
namespace UnityEngine.Rendering
{
	internal static class Rendering
	{
	}
}
