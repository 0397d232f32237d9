// Stand-in for the phone's touch screen and keys: the Player and tests feed it; Input reads it.
using System;
using System.Collections.Generic;

namespace UnityEngine.StandIn
{
	public static class Device
	{
		internal static int s_DownFrame = -1, s_UpFrame = -1, s_MoveFrame = -1;
		internal static Vector2 s_Delta;
		internal static readonly Dictionary<KeyCode, int> s_Keys = new Dictionary<KeyCode, int>();
		internal static readonly Dictionary<string, float> s_Axes = new Dictionary<string, float>();

		/// <summary>Pointer (mouse / first touch) position in screen pixels.</summary>
		public static Vector2 PointerPosition { get; private set; }
		public static bool PointerDown { get; private set; }
		public static DeviceOrientation Orientation { get; set; } = DeviceOrientation.Portrait;

		// Input reports each event during the next frame Engine.Step runs.
		static int Next => Time.frameCount + 1;
		public static void Press(Vector2 screen) { PointerPosition = screen; PointerDown = true; s_DownFrame = Next; }
		public static void Move(Vector2 screen) { s_Delta = screen - PointerPosition; PointerPosition = screen; s_MoveFrame = Next; }
		public static void Release(Vector2 screen) { if (screen != PointerPosition) Move(screen); PointerDown = false; s_UpFrame = Next; }
		/// <summary>The key is down during the next frame and up the frame after.</summary>
		public static void Key(KeyCode key) => s_Keys[key] = Next;
		/// <summary>Feeds an Input.GetAxis value (e.g. "Mouse ScrollWheel") until changed.</summary>
		public static void Axis(string name, float value) => s_Axes[name] = value;

		/// <summary>Set by the UI stand-in: delivers a tap to a UI object (pointer handlers, Button.onClick, Toggle); returns whether it was handled.</summary>
		public static Func<GameObject, bool> TapHandler;
		public static bool Tap(GameObject go)
		{
			if (TapHandler != null) return TapHandler(go);
			Debug.LogWarning("Device.Tap: no UI tap handler is set");
			return false;
		}

		internal static KeyCode ParseKey(string name)
		{
			var n = name.Replace(" ", "");
			if (n.Length == 1 && char.IsDigit(n[0])) n = "Alpha" + n;
			if (n == "enter") n = "Return";
			if (n is "up" or "down" or "left" or "right") n += "Arrow";
			if (Enum.TryParse(n, true, out KeyCode k)) return k;
			throw new ArgumentException($"Input Key named: {name} is unknown");
		}

		internal static void ResetState()
		{
			s_DownFrame = s_UpFrame = s_MoveFrame = -1; s_Keys.Clear(); s_Axes.Clear(); PointerDown = false; PointerPosition = Vector2.zero;
		}
	}
}
