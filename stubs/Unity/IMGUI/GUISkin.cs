// Stand-in for UnityEngine.GUISkin: the styles of the IMGUI controls.
namespace UnityEngine
{
	public class GUISkin
	{
		public GUIStyle box = new GUIStyle();
		public GUIStyle label = new GUIStyle();
		public GUIStyle button = new GUIStyle { alignment = TextAnchor.MiddleCenter };
		public GUIStyle textField = new GUIStyle();
		public GUIStyle toggle = new GUIStyle();
	}
}
