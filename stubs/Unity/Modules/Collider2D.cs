// Stand-in for UnityEngine.Collider2D and PolygonCollider2D: an outline in the transform's plane
// (position and lossy scale; rotation is ignored) for point tests and bounds.
namespace UnityEngine
{
	public abstract class Collider2D : Behaviour
	{
		public bool isTrigger;

		protected Collider2D() { Physics2DEvents.Hook(); }

		internal Rigidbody2D attachedRigidbody { get { return GetComponentInParent<Rigidbody2D>(); } }

		protected Vector2 ToWorld(Vector2 local)
		{
			Vector3 p = transform.position, s = transform.lossyScale;
			return new Vector2(p.x + local.x * s.x, p.y + local.y * s.y);
		}

		public abstract Bounds bounds { get; }
		public abstract bool OverlapPoint(Vector2 point);
	}

	/// <summary>Starts as a unit square (Unity fits the sprite's outline, which does not exist here).</summary>
	public class PolygonCollider2D : Collider2D
	{
		[SerializeField] Vector2[] m_Points = { new Vector2(-0.5f, -0.5f), new Vector2(0.5f, -0.5f), new Vector2(0.5f, 0.5f), new Vector2(-0.5f, 0.5f) };

		public Vector2[] points { get { return m_Points; } set { m_Points = value ?? new Vector2[0]; } }

		public override Bounds bounds
		{
			get
			{
				var b = new Bounds(transform.position, Vector3.zero);
				for (int i = 0; i < m_Points.Length; i++)
				{
					var w = ToWorld(m_Points[i]);
					var v = new Vector3(w.x, w.y, transform.position.z);
					if (i == 0) b = new Bounds(v, Vector3.zero); else b.Encapsulate(v);
				}
				return b;
			}
		}

		/// <summary>Even-odd rule.</summary>
		public override bool OverlapPoint(Vector2 point)
		{
			bool inside = false;
			for (int i = 0, j = m_Points.Length - 1; i < m_Points.Length; j = i++)
			{
				Vector2 a = ToWorld(m_Points[i]), b = ToWorld(m_Points[j]);
				if ((a.y > point.y) != (b.y > point.y) && point.x < (b.x - a.x) * (point.y - a.y) / (b.y - a.y) + a.x) inside = !inside;
			}
			return inside;
		}
	}
}
