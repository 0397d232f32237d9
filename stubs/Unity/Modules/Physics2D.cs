// Stand-in for UnityEngine.Physics2D, RaycastHit2D and Rigidbody2D: no simulation; queries test the
// enabled colliders of active objects.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Rigidbody2D : Component
	{
		public bool isKinematic;
	}

	public struct RaycastHit2D
	{
		/// <summary>
		/// Only the collider is filled in here; Unity's RaycastHit2D also gives the hit point,
		/// normal and distance.
		/// </summary>
		public Collider2D collider { get; internal set; }
		public Transform transform { get { return collider != null ? collider.transform : null; } }
	}

	public static class Physics2D
	{
		internal const int DefaultRaycastLayers = -5;

		static IEnumerable<Collider2D> Colliders(int layerMask)
		{
			foreach (var c in Object.FindObjectsOfType<Collider2D>())
				if (c.isActiveAndEnabled && (layerMask & (1 << c.gameObject.layer)) != 0) yield return c;
		}

		internal static Collider2D OverlapPoint(Vector2 point, int layerMask = DefaultRaycastLayers)
		{
			foreach (var c in Colliders(layerMask)) if (c.OverlapPoint(point)) return c;
			return null;
		}

		/// <summary>The nearest collider whose bounds the ray enters within distance (a zero direction
		/// tests the origin point against the collider's shape).</summary>
		public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
		{
			var best = new RaycastHit2D();
			float bestT = float.PositiveInfinity;
			var d = direction.normalized;
			foreach (var c in Colliders(layerMask))
			{
				float t;
				if (d == Vector2.zero) { if (!c.OverlapPoint(origin)) continue; t = 0f; }
				else if (!Enter(c.bounds, origin, d, out t) || t > distance) continue;
				if (t < bestT) { bestT = t; best = new RaycastHit2D { collider = c }; }
			}
			return best;
		}

		static bool Enter(Bounds b, Vector2 o, Vector2 d, out float t)
		{
			float tMin = 0f, tMax = float.PositiveInfinity;
			for (int i = 0; i < 2; i++)
			{
				float oi = i == 0 ? o.x : o.y, di = i == 0 ? d.x : d.y, lo = i == 0 ? b.min.x : b.min.y, hi = i == 0 ? b.max.x : b.max.y;
				if (Mathf.Abs(di) < 1e-9f) { if (oi < lo || oi > hi) { t = 0f; return false; } continue; }
				float t1 = (lo - oi) / di, t2 = (hi - oi) / di;
				tMin = Mathf.Max(tMin, Mathf.Min(t1, t2));
				tMax = Mathf.Min(tMax, Mathf.Max(t1, t2));
			}
			t = tMin;
			return tMin <= tMax;
		}
	}
}
