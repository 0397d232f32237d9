// Stand-in for UnityEngine.GUILayoutOption: a fixed width or height of a layout control.
namespace UnityEngine
{
	public sealed class GUILayoutOption
	{
		internal readonly bool isWidth;
		internal readonly float value;
		internal GUILayoutOption(bool isWidth, float value) { this.isWidth = isWidth; this.value = value; }
	}
}
