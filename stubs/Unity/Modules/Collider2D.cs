// Stand-in for UnityEngine.Collider2D, BoxCollider2D, CircleCollider2D and PolygonCollider2D:
// shapes in the transform's plane (position and lossy scale; rotation is ignored) for point tests.
using System.Collections.Generic;

namespace UnityEngine
{
	public abstract class Collider2D : Behaviour
	{
		public bool isTrigger;
		public Vector2 offset;

		protected Collider2D() { Physics2DEvents.Hook(); }

		public Rigidbody2D attachedRigidbody { get { return GetComponentInParent<Rigidbody2D>(); } }

		protected Vector2 Scale { get { var s = transform.lossyScale; return new Vector2(s.x, s.y); } }
		protected Vector2 ToWorld(Vector2 local) { var p = transform.position; return new Vector2(p.x + local.x * Scale.x, p.y + local.y * Scale.y); }

		public abstract Bounds bounds { get; }
		public abstract bool OverlapPoint(Vector2 point);
	}

	public class BoxCollider2D : Collider2D
	{
		public Vector2 size = Vector2.one;

		public override Bounds bounds
		{
			get
			{
				var c = ToWorld(offset);
				return new Bounds(new Vector3(c.x, c.y, transform.position.z), new Vector3(Mathf.Abs(size.x * Scale.x), Mathf.Abs(size.y * Scale.y), 0f));
			}
		}

		public override bool OverlapPoint(Vector2 point) { var b = bounds; return Mathf.Abs(point.x - b.center.x) <= b.extents.x && Mathf.Abs(point.y - b.center.y) <= b.extents.y; }
	}

	public class CircleCollider2D : Collider2D
	{
		public float radius = 0.5f;
		float R { get { return radius * Mathf.Max(Mathf.Abs(Scale.x), Mathf.Abs(Scale.y)); } }

		public override Bounds bounds
		{
			get { var c = ToWorld(offset); return new Bounds(new Vector3(c.x, c.y, transform.position.z), new Vector3(2f * R, 2f * R, 0f)); }
		}

		public override bool OverlapPoint(Vector2 point) { return (point - ToWorld(offset)).magnitude <= R; }
	}

	/// <summary>Starts as a unit square (Unity fits the sprite; there is no outline here).</summary>
	public class PolygonCollider2D : Collider2D
	{
		List<Vector2[]> m_Paths = new List<Vector2[]> { new[] { new Vector2(-0.5f, -0.5f), new Vector2(0.5f, -0.5f), new Vector2(0.5f, 0.5f), new Vector2(-0.5f, 0.5f) } };

		public Vector2[] points { get { return m_Paths.Count > 0 ? m_Paths[0] : new Vector2[0]; } set { SetPath(0, value); } }
		public int pathCount { get { return m_Paths.Count; } set { while (m_Paths.Count < value) m_Paths.Add(new Vector2[0]); if (m_Paths.Count > value) m_Paths.RemoveRange(value, m_Paths.Count - value); } }
		public Vector2[] GetPath(int index) { return m_Paths[index]; }
		public void SetPath(int index, Vector2[] path) { if (pathCount <= index) pathCount = index + 1; m_Paths[index] = path ?? new Vector2[0]; }

		public override Bounds bounds
		{
			get
			{
				bool any = false;
				var b = new Bounds(transform.position, Vector3.zero);
				foreach (var path in m_Paths)
					foreach (var p in path)
					{
						var w = ToWorld(p + offset);
						var v = new Vector3(w.x, w.y, transform.position.z);
						if (!any) { b = new Bounds(v, Vector3.zero); any = true; }
						else b.Encapsulate(v);
					}
				return b;
			}
		}

		/// <summary>Even-odd rule over all paths.</summary>
		public override bool OverlapPoint(Vector2 point)
		{
			bool inside = false;
			foreach (var path in m_Paths)
				for (int i = 0, j = path.Length - 1; i < path.Length; j = i++)
				{
					Vector2 a = ToWorld(path[i] + offset), b = ToWorld(path[j] + offset);
					if ((a.y > point.y) != (b.y > point.y) && point.x < (b.x - a.x) * (point.y - a.y) / (b.y - a.y) + a.x) inside = !inside;
				}
			return inside;
		}
	}
}
