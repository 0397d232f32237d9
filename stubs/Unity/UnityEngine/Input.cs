// Stand-in for UnityEngine.Input, Touch, TouchPhase and KeyCode: reads the device stand-in (UnityEngine.StandIn.Device).
using System;
using UnityEngine.StandIn;

namespace UnityEngine
{
	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

	public struct Touch
	{
		public int fingerId { get; set; }
		public Vector2 position { get; set; }
		public Vector2 rawPosition { get; set; }
		public Vector2 deltaPosition { get; set; }
		public float deltaTime { get; set; }
		public int tapCount { get; set; }
		public TouchPhase phase { get; set; }
	}

	public static class Input
	{
		public static Vector3 mousePosition => Device.PointerPosition;
		/// <summary>
		/// Fixed at true in this stub, while Unity reports whether the running device actually
		/// supports touch.
		/// </summary>
		public static bool touchSupported => true;
		public static bool multiTouchEnabled { get; set; } = true;
		public static bool simulateMouseWithTouches { get; set; } = true;
		public static DeviceOrientation deviceOrientation => Device.Orientation;

		/// <summary>
		/// Only button 0 is ever reported here, so buttons 1 and 2 always give false, unlike Unity,
		/// which reports the right and middle buttons as well.
		/// </summary>
		public static bool GetMouseButton(int button) => button == 0 && (Device.PointerDown || Device.s_DownFrame == Time.frameCount);
		public static bool GetMouseButtonDown(int button) => button == 0 && Device.s_DownFrame == Time.frameCount;
		public static bool GetMouseButtonUp(int button) => button == 0 && Device.s_UpFrame == Time.frameCount;

		public static int touchCount => GetMouseButton(0) || GetMouseButtonUp(0) ? 1 : 0;
		public static Touch GetTouch(int index)
		{
			if (index >= touchCount) throw new ArgumentException("Index out of bounds.");
			var f = Time.frameCount;
			var phase = Device.s_DownFrame == f ? TouchPhase.Began : Device.s_UpFrame == f ? TouchPhase.Ended : Device.s_MoveFrame == f ? TouchPhase.Moved : TouchPhase.Stationary;
			return new Touch { fingerId = 0, position = Device.PointerPosition, rawPosition = Device.PointerPosition, phase = phase, tapCount = 1, deltaTime = Time.unscaledDeltaTime,
				deltaPosition = Device.s_MoveFrame == f ? Device.s_Delta : Vector2.zero };
		}
		public static Touch[] touches { get { var t = new Touch[touchCount]; for (int i = 0; i < t.Length; i++) t[i] = GetTouch(i); return t; } }

		public static bool GetKey(KeyCode key) => key == KeyCode.Mouse0 ? GetMouseButton(0) : Device.s_Keys.TryGetValue(key, out int f) && f == Time.frameCount;
		public static bool GetKeyDown(KeyCode key) => key == KeyCode.Mouse0 ? GetMouseButtonDown(0) : GetKey(key);
		public static bool GetKeyUp(KeyCode key) => key == KeyCode.Mouse0 ? GetMouseButtonUp(0) : Device.s_Keys.TryGetValue(key, out int f) && f + 1 == Time.frameCount;
		public static bool GetKey(string name) => GetKey(Device.ParseKey(name));
		public static bool GetKeyDown(string name) => GetKeyDown(Device.ParseKey(name));
		public static bool GetKeyUp(string name) => GetKeyUp(Device.ParseKey(name));
		public static bool anyKey => GetMouseButton(0) || Device.s_Keys.ContainsValue(Time.frameCount);
		public static bool anyKeyDown => GetMouseButtonDown(0) || Device.s_Keys.ContainsValue(Time.frameCount);

		public static float GetAxis(string axisName) => Device.s_Axes.TryGetValue(axisName, out var v) ? v : 0;
		/// <summary>
		/// Returns the same stored value as GetAxis, while in Unity GetAxis applies input smoothing
		/// and GetAxisRaw does not.
		/// </summary>
		public static float GetAxisRaw(string axisName) => GetAxis(axisName);
		public static void ResetInputAxes() => Device.s_Axes.Clear();
	}

	public enum KeyCode
	{
		None = 0, Backspace = 8, Tab = 9, Clear = 12, Return = 13, Pause = 19, Escape = 27, Space = 32,
		Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
		A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z, Delete = 127,
		UpArrow = 273, DownArrow, RightArrow, LeftArrow, Insert, Home, End, PageUp, PageDown,
		F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
		RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
		Mouse0 = 323, Mouse1, Mouse2
	}
}
