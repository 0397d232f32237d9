// Stand-in for UnityEngine.GUIStyle: keeps the values set on it.
namespace UnityEngine
{
	public class GUIStyle
	{
		public int fontSize;
		public TextAnchor alignment;
		public bool wordWrap;
		public GUIStyle() { }
		public GUIStyle(GUIStyle other) { fontSize = other.fontSize; alignment = other.alignment; wordWrap = other.wordWrap; }
	}
}
