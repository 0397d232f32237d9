// Stand-in for UnityEngine.GUILayout: places controls one after another in areas, horizontal and
// vertical groups (fixed sizes from Width/Height, else a size from the text) and records them
// through GUI; Button and Toggle answer presses.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public static class GUILayout
	{
		class Group { public Vector2 origin, cursor, extent, area; public bool horizontal; }
		static readonly Stack<Group> s_Groups = new Stack<Group>();
		static Group Top { get { if (s_Groups.Count == 0) Reset(); return s_Groups.Peek(); } }

		internal static void Reset() { s_Groups.Clear(); s_Groups.Push(new Group()); }
		internal static Rect InArea(Rect r) => new Rect(Top.area + r.position, r.size);

		static void Advance(Group g, float w, float h)
		{
			if (g.horizontal) { g.cursor.x += w; g.extent = new Vector2(g.cursor.x, Math.Max(g.extent.y, h)); }
			else { g.cursor.y += h; g.extent = new Vector2(Math.Max(g.extent.x, w), g.cursor.y); }
		}

		static Rect Next(string text, GUIStyle style, GUILayoutOption[] options)
		{
			// Widths and heights come from a fixed guess (8 per character plus 16, at least 32
			// wide; font size plus 8, else 22 high), unlike Unity, which measures the content with
			// the style.
			float h = style != null && style.fontSize > 0 ? style.fontSize + 8 : 22, w = Math.Max(32, (text ?? "").Length * 8 + 16);
			foreach (var o in options ?? Array.Empty<GUILayoutOption>()) { if (o.isWidth) w = o.value; else h = o.value; }
			var g = Top;
			var r = new Rect(g.origin + g.cursor, new Vector2(w, h));
			Advance(g, w, h);
			return r;
		}

		static void Begin(bool horizontal, Vector2? area = null)
		{
			var p = Top;
			var origin = area.HasValue ? p.area + area.Value : p.origin + p.cursor;
			s_Groups.Push(new Group { origin = origin, horizontal = horizontal, area = area.HasValue ? origin : p.area });
		}

		static void End(bool advance)
		{
			if (s_Groups.Count <= 1) return;
			var g = s_Groups.Pop();
			if (advance) Advance(Top, g.extent.x, g.extent.y);
		}

		public static GUILayoutOption Width(float width) => new GUILayoutOption(true, width);
		public static GUILayoutOption Height(float height) => new GUILayoutOption(false, height);

		public static void Label(string text, params GUILayoutOption[] options) => GUI.Draw("label", text, Next(text, GUI.skin.label, options));
		public static void Label(string text, GUIStyle style, params GUILayoutOption[] options) => GUI.Draw("label", text, Next(text, style, options));
		public static bool Button(string text, params GUILayoutOption[] options) => GUI.Hit("button", text, Next(text, GUI.skin.button, options));
		public static bool Button(string text, GUIStyle style, params GUILayoutOption[] options) => GUI.Hit("button", text, Next(text, style, options));
		public static bool Button(Texture image, params GUILayoutOption[] options) => Button(image ? image.name : "", options);
		/// <summary>
		/// Always returns the text it was given, so typing never edits it here, unlike Unity's
		/// TextField, which returns the edited text.
		/// </summary>
		public static string TextField(string text, params GUILayoutOption[] options) { GUI.Draw("textfield", text, Next(text, GUI.skin.textField, options)); return text; }
		public static bool Toggle(bool value, Texture image, params GUILayoutOption[] options) => GUI.Hit("toggle", image ? image.name : "", Next("", GUI.skin.toggle, options)) ? !value : value;
		public static void Space(float pixels) => Advance(Top, Top.horizontal ? pixels : 0, Top.horizontal ? 0 : pixels);

		public static void BeginArea(Rect screenRect) => Begin(false, screenRect.position);
		public static void EndArea() => End(false);
		public static void BeginHorizontal(params GUILayoutOption[] options) => Begin(true);
		public static void EndHorizontal() => End(true);
		public static void BeginVertical(params GUILayoutOption[] options) => Begin(false);
		public static void EndVertical() => End(true);
		/// <summary>
		/// Never scrolls and ignores the options: the given position comes back unchanged, unlike
		/// Unity.
		/// </summary>
		public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options) { Begin(false); return scrollPosition; }
		public static void EndScrollView() => End(true);
	}
}
