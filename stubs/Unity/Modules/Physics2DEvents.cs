// Stand-in helper (no Unity counterpart) for the 2D physics messages: each frame, from the device
// pointer through Camera.main, OnMouseDown / OnMouseUp / OnMouseUpAsButton to the object whose
// collider is under it; and OnTriggerEnter2D / OnTriggerExit2D between overlapping collider bounds
// (one a trigger, one with a Rigidbody2D). Hooked once the first collider exists.
using System.Collections.Generic;
using UnityEngine.StandIn;

namespace UnityEngine
{
	internal static class Physics2DEvents
	{
		static GameObject s_Pressed;
		static HashSet<(Collider2D, Collider2D)> s_Touching = new HashSet<(Collider2D, Collider2D)>();

		public static void Hook()
		{
			Engine.FrameStarted -= Tick;
			Engine.FrameStarted += Tick;
		}

		static GameObject Under(Vector3 screen)
		{
			var cam = Camera.main;
			if (cam == null) return null;
			var c = Physics2D.OverlapPoint(cam.ScreenToWorldPoint(screen));
			return c != null ? c.gameObject : null;
		}

		static void Tick()
		{
			if (Input.GetMouseButtonDown(0))
			{
				s_Pressed = Under(Input.mousePosition);
				if (s_Pressed != null) s_Pressed.SendMessage("OnMouseDown");
			}
			if (Input.GetMouseButtonUp(0) && s_Pressed != null)
			{
				var go = s_Pressed;
				s_Pressed = null;
				go.SendMessage("OnMouseUp");
				if (go != null && Under(Input.mousePosition) == go) go.SendMessage("OnMouseUpAsButton");
			}

			var all = Object.FindObjectsOfType<Collider2D>();
			var now = new HashSet<(Collider2D, Collider2D)>();
			for (int i = 0; i < all.Length; i++)
				for (int j = i + 1; j < all.Length; j++)
				{
					Collider2D a = all[i], b = all[j];
					if (!a.isActiveAndEnabled || !b.isActiveAndEnabled || a.gameObject == b.gameObject) continue;
					if (!(a.isTrigger || b.isTrigger) || (a.attachedRigidbody == null && b.attachedRigidbody == null)) continue;
					Bounds p = a.bounds, q = b.bounds;
					if (p.min.x > q.max.x || q.min.x > p.max.x || p.min.y > q.max.y || q.min.y > p.max.y) continue;
					var pair = a.GetInstanceID() < b.GetInstanceID() ? (a, b) : (b, a);
					now.Add(pair);
					if (!s_Touching.Contains(pair)) Send("OnTriggerEnter2D", pair.Item1, pair.Item2);
				}
			foreach (var pair in s_Touching)
				if (!now.Contains(pair)) Send("OnTriggerExit2D", pair.Item1, pair.Item2);
			s_Touching = now;
		}

		static void Send(string message, Collider2D a, Collider2D b)
		{
			if (a != null && b != null) { a.gameObject.SendMessage(message, b); b.gameObject.SendMessage(message, a); }
		}
	}
}
