// Stand-in for UnityEngine.GUI (the immediate-mode GUI). At the end of each frame
// (Engine.FrameEnded) it calls OnGUI on every active, enabled MonoBehaviour that has one and records
// what they draw (GUI.Drawn, in GUI coordinates: origin top-left). A drawn button or toggle is
// pressed by a pointer press inside its rect that frame (Device.Press / Input), or by GUI.PressNext.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine.StandIn;

namespace UnityEngine
{
	public static class GUI
	{
		/// <summary>Stand-in: one drawn control of the last OnGUI pass.</summary>
		public struct Control
		{
			public string kind, text;
			public Rect rect;
			public override string ToString() => $"{kind} \"{text}\" {rect}";
		}

		public static GUISkin skin { get; set; } = new GUISkin();

		/// <summary>Stand-in: what the last frame's OnGUI calls drew, in order.</summary>
		public static IReadOnlyList<Control> Drawn => s_Last;

		/// <summary>Stand-in: the next button or toggle drawn with this label (a texture's name) is pressed; with an
		/// index, the index-th one (from 0) drawn with it in one OnGUI pass.</summary>
		public static void PressNext(string label, int index = 0) { s_PressLabel = label; s_PressIndex = index; }

		static List<Control> s_Last = new List<Control>(), s_Current = new List<Control>();
		static string s_PressLabel;
		static int s_PressIndex, s_Seen;
		static Vector2? s_PressPoint;
		static readonly Dictionary<Type, MethodInfo> s_OnGUI = new Dictionary<Type, MethodInfo>();

#pragma warning disable CA2255 // the stand-in hooks itself into the frame loop when the assembly loads
		[ModuleInitializer]
		internal static void Install() => Engine.FrameEnded += Pass;
#pragma warning restore CA2255

		static void Pass()
		{
			s_Current = new List<Control>();
			s_Seen = 0;
			s_PressPoint = Input.GetMouseButtonDown(0) ? new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y) : (Vector2?)null;
			foreach (var mb in Object.FindObjectsOfType<MonoBehaviour>())
			{
				var type = mb.GetType();
				if (!s_OnGUI.TryGetValue(type, out var method))
				{
					for (var t = type; method == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
						method = t.GetMethod("OnGUI", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
					s_OnGUI[type] = method;
				}
				if (method == null || !mb || !mb.isActiveAndEnabled) continue;
				GUILayout.Reset();
				try { method.Invoke(mb, null); }
				catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
			}
			s_Last = s_Current;
			s_PressPoint = null;
		}

		internal static void Draw(string kind, string text, Rect rect) => s_Current.Add(new Control { kind = kind, text = text, rect = rect });

		/// <summary>Records an interactive control; true when it is pressed this pass.</summary>
		internal static bool Hit(string kind, string text, Rect rect)
		{
			Draw(kind, text, rect);
			if (s_PressLabel != null && s_PressLabel == text && s_Seen++ == s_PressIndex) { s_PressLabel = null; return true; }
			if (s_PressPoint.HasValue && rect.Contains(s_PressPoint.Value)) { s_PressPoint = null; return true; }
			return false;
		}

		public static void Box(Rect position, string text) => Draw("box", text, GUILayout.InArea(position));
	}
}
