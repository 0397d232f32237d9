// Stand-in for uGUI's input module and graphic raycasting: the device stand-in's taps, presses,
// releases and moves reach the pointer handlers of the topmost UI object under the pointer.
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;
using UnityEngine.StandIn;

namespace UnityEngine.UI
{
	internal static class UIInput
	{
		static int s_Frame;
		static Vector2 s_LastPos = new Vector2(float.NaN, float.NaN);
		static GameObject s_Pressed, s_Hovered;
		static PointerEventData s_Data;

		public static void Ensure()
		{
			if (Device.TapHandler == null) Device.TapHandler = Tap;
			Engine.FrameStarted -= Tick;
			Engine.FrameStarted += Tick;
		}

		// The topmost active raycast-target graphic under the screen point whose raycaster is on.
		public static GameObject Raycast(Vector2 screen)
		{
			Graphic best = null;
			List<int> bestKey = null;
			int bestOrder = int.MinValue;
			foreach (Graphic g in Object.FindObjectsOfType<Graphic>())
			{
				if (!g.raycastTarget || !g.isActiveAndEnabled || g.rectTransform == null) continue;
				Canvas canvas = g.canvas;
				if (canvas == null || RaycasterOn(g.transform) != true || !BlocksRaycasts(g.transform)) continue;
				if (!RectTransformUtility.RectangleContainsScreenPoint(g.rectTransform, screen, canvas.ScreenCamera)) continue;
				int order = SortingOrder(canvas);
				List<int> key = Key(g.transform);
				if (best == null || order > bestOrder || order == bestOrder && Compare(key, bestKey) > 0)
				{
					best = g; bestKey = key; bestOrder = order;
				}
			}
			return best != null ? best.gameObject : null;
		}

		// The order of the nearest canvas that overrides sorting, else of the root canvas.
		static int SortingOrder(Canvas c)
		{
			for (Transform t = c.transform; t != null; t = t.parent)
			{
				Canvas k = t.GetComponent<Canvas>();
				if (k != null && (k.overrideSorting || t.parent == null || k == c.rootCanvas)) return k.sortingOrder;
			}
			return 0;
		}

		// Whether the nearest canvas raycaster above is on; null when there is none.
		static bool? RaycasterOn(Transform t)
		{
			for (; t != null; t = t.parent)
			{
				if (t.GetComponent<Canvas>() == null) continue;
				GraphicRaycaster r = t.GetComponent<GraphicRaycaster>();
				if (r != null) return r.enabled;
			}
			return null;
		}

		static bool BlocksRaycasts(Transform t)
		{
			for (; t != null; t = t.parent)
			{
				bool stop = false;
				foreach (CanvasGroup g in t.GetComponents<CanvasGroup>())
				{
					if (!g.enabled) continue;
					if (!g.blocksRaycasts) return false;
					if (g.ignoreParentGroups) stop = true;
				}
				if (stop) return true;
			}
			return true;
		}

		// Drawing order: sibling indices from the root down; later draws on top.
		static List<int> Key(Transform t)
		{
			var key = new List<int>();
			for (; t != null; t = t.parent) key.Insert(0, t.GetSiblingIndex());
			return key;
		}

		static int Compare(List<int> a, List<int> b)
		{
			for (int i = 0; i < a.Count && i < b.Count; i++) if (a[i] != b[i]) return a[i].CompareTo(b[i]);
			return a.Count.CompareTo(b.Count);
		}

		static List<T> Handlers<T>(GameObject go) where T : class
		{
			var list = new List<T>();
			foreach (Component c in go.GetComponents<Component>())
			{
				T h = c as T;
				Behaviour b = c as Behaviour;
				if (h != null && (b == null || b.isActiveAndEnabled)) list.Add(h);
			}
			return list;
		}

		// The first object from go upwards that handles T.
		static GameObject FindHandler<T>(GameObject go) where T : class
		{
			for (Transform t = go != null ? go.transform : null; t != null; t = t.parent)
				if (Handlers<T>(t.gameObject).Count > 0) return t.gameObject;
			return null;
		}

		static GameObject Execute<T>(GameObject go, Action<T> call, bool upwards = true) where T : class
		{
			GameObject target = upwards ? FindHandler<T>(go) : go;
			// As ExecuteEvents: a handler's exception is logged and the others still run.
			if (target != null)
				foreach (T h in Handlers<T>(target))
					try { call(h); } catch (Exception e) { Debug.LogException(e); }
			return target;
		}

		static PointerEventData Data(Vector2 pos)
		{
			var d = new PointerEventData(EventSystem.current) { position = pos, pressPosition = pos, clickCount = 1 };
			return d;
		}

		static Vector2 ScreenCenter(GameObject go)
		{
			RectTransform rt = go.transform as RectTransform;
			Canvas canvas = go.GetComponentInParent<Canvas>();
			if (rt == null) return Device.PointerPosition;
			return RectTransformUtility.WorldToScreenPoint(canvas != null ? canvas.ScreenCamera : null, rt.TransformPoint(rt.rect.center));
		}

		// Device.Tap(go): press, release and click on go (or the first of its parents that handles each),
		// unless its canvas' raycaster is off or a CanvasGroup above blocks raycasts, as for a finger.
		public static bool Tap(GameObject go)
		{
			if (go == null || !go.activeInHierarchy || RaycasterOn(go.transform) == false || !BlocksRaycasts(go.transform)) return false;
			PointerEventData d = Data(ScreenCenter(go));
			d.rawPointerPress = go;
			GameObject down = Execute<IPointerDownHandler>(go, h => h.OnPointerDown(d));
			GameObject click = FindHandler<IPointerClickHandler>(go);
			d.pointerPress = down != null ? down : click;
			GameObject up = d.pointerPress != null ? Execute<IPointerUpHandler>(d.pointerPress, h => h.OnPointerUp(d)) : null;
			if (click != null && go.activeInHierarchy) Execute<IPointerClickHandler>(click, h => h.OnPointerClick(d));
			return down != null || up != null || click != null;
		}

		// Presses and releases the device reported for this frame (both, when they came together).
		static void Tick()
		{
			int frame = Time.frameCount;
			if (frame < s_Frame) { s_Pressed = s_Hovered = null; s_Data = null; s_LastPos = new Vector2(float.NaN, float.NaN); }
			s_Frame = frame;
			for (int i = Canvas.s_All.Count - 1; i >= 0; i--)
			{
				Canvas c = Canvas.s_All[i];
				if (c == null) Canvas.s_All.RemoveAt(i);
				else if (c.gameObject.activeInHierarchy) c.Fit();
			}
			Vector2 pos = Device.PointerPosition;
			bool pressed = Device.s_DownFrame == frame, released = Device.s_UpFrame == frame;
			if (!pressed && !released && pos == s_LastPos) return;
			s_LastPos = pos;
			GameObject hit = Raycast(pos);
			if (s_Data != null) { s_Data.delta = pos - s_Data.position; s_Data.position = pos; }
			Hover(hit, pos);
			if (pressed)
			{
				s_Data = Data(pos);
				s_Data.rawPointerPress = hit;
				GameObject down = Execute<IPointerDownHandler>(hit, h => h.OnPointerDown(s_Data));
				s_Pressed = s_Data.pointerPress = down != null ? down : FindHandler<IPointerClickHandler>(hit);
			}
			if (released && s_Data != null)
			{
				PointerEventData d = s_Data;
				if (s_Pressed != null) Execute<IPointerUpHandler>(s_Pressed, h => h.OnPointerUp(d));
				GameObject click = FindHandler<IPointerClickHandler>(hit);
				if (click != null && click == s_Pressed) Execute<IPointerClickHandler>(click, h => h.OnPointerClick(d));
				s_Pressed = null;
				s_Data = null;
			}
		}

		// Exit for the objects the pointer left, enter for the ones it came over (with their parents).
		static void Hover(GameObject hit, Vector2 pos)
		{
			if (hit == s_Hovered) return;
			var oldChain = Chain(s_Hovered);
			var newChain = Chain(hit);
			PointerEventData d = s_Data ?? Data(pos);
			d.pointerEnter = hit;
			foreach (GameObject g in oldChain) if (g != null && !newChain.Contains(g)) Execute<IPointerExitHandler>(g, h => h.OnPointerExit(d), false);
			foreach (GameObject g in newChain) if (!oldChain.Contains(g)) Execute<IPointerEnterHandler>(g, h => h.OnPointerEnter(d), false);
			s_Hovered = hit;
		}

		static List<GameObject> Chain(GameObject go)
		{
			var list = new List<GameObject>();
			for (Transform t = go != null ? go.transform : null; t != null; t = t.parent) list.Add(t.gameObject);
			return list;
		}
	}
}
