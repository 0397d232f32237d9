// Stand-in for UnityEngine.Rect, RectInt and Bounds.
using System;

namespace UnityEngine
{
	[Serializable]
	public struct Rect : IEquatable<Rect>
	{
		[SerializeField] float m_XMin, m_YMin, m_Width, m_Height;
		public Rect(float x, float y, float width, float height) { m_XMin = x; m_YMin = y; m_Width = width; m_Height = height; }
		public Rect(Vector2 position, Vector2 size) : this(position.x, position.y, size.x, size.y) { }
		public static Rect zero => new Rect(0, 0, 0, 0);
		public static Rect MinMaxRect(float xmin, float ymin, float xmax, float ymax) => new Rect(xmin, ymin, xmax - xmin, ymax - ymin);
		public float x { get => m_XMin; set => m_XMin = value; }
		public float y { get => m_YMin; set => m_YMin = value; }
		public float width { get => m_Width; set => m_Width = value; }
		public float height { get => m_Height; set => m_Height = value; }
		public Vector2 position { get => new Vector2(x, y); set { x = value.x; y = value.y; } }
		public Vector2 size { get => new Vector2(width, height); set { width = value.x; height = value.y; } }
		public Vector2 center { get => new Vector2(x + width / 2, y + height / 2); set { x = value.x - width / 2; y = value.y - height / 2; } }
		public Vector2 min { get => new Vector2(xMin, yMin); set { xMin = value.x; yMin = value.y; } }
		public Vector2 max { get => new Vector2(xMax, yMax); set { xMax = value.x; yMax = value.y; } }
		/// <summary>
		/// For a negative width or height these getters give the smaller and larger edge, whereas
		/// Unity's Rect returns x and x + width as they are, so Contains and Overlaps also differ
		/// from Unity for such rects.
		/// </summary>
		public float xMin { get => Math.Min(x, x + width); set { float m = xMax; x = value; width = m - x; } }
		public float yMin { get => Math.Min(y, y + height); set { float m = yMax; y = value; height = m - y; } }
		public float xMax { get => Math.Max(x, x + width); set => width = value - x; }
		public float yMax { get => Math.Max(y, y + height); set => height = value - y; }
		public bool Contains(Vector2 p) => p.x >= xMin && p.x < xMax && p.y >= yMin && p.y < yMax;
		public bool Contains(Vector3 p) => Contains((Vector2)p);
		public bool Overlaps(Rect o) => o.xMax > xMin && o.xMin < xMax && o.yMax > yMin && o.yMin < yMax;
		public static bool operator ==(Rect a, Rect b) => a.x == b.x && a.y == b.y && a.width == b.width && a.height == b.height;
		public static bool operator !=(Rect a, Rect b) => !(a == b);
		public bool Equals(Rect o) => this == o;
		public override bool Equals(object o) => o is Rect r && this == r;
		public override int GetHashCode() => x.GetHashCode() ^ (width.GetHashCode() << 2) ^ (y.GetHashCode() >> 2) ^ (height.GetHashCode() >> 1);
		public override string ToString() => $"(x:{Mathf.F2(x)}, y:{Mathf.F2(y)}, width:{Mathf.F2(width)}, height:{Mathf.F2(height)})";
	}

	[Serializable]
	public struct RectInt
	{
		[SerializeField] int m_XMin, m_YMin, m_Width, m_Height;
		public RectInt(int x, int y, int width, int height) { m_XMin = x; m_YMin = y; m_Width = width; m_Height = height; }
		public int x { get => m_XMin; set => m_XMin = value; }
		public int y { get => m_YMin; set => m_YMin = value; }
		public int width { get => m_Width; set => m_Width = value; }
		public int height { get => m_Height; set => m_Height = value; }
		/// <summary>
		/// These bounds are read-only here, while Unity's RectInt also lets xMin, yMin, xMax and
		/// yMax be set.
		/// </summary>
		public int xMin => Math.Min(x, x + width);
		public int yMin => Math.Min(y, y + height);
		public int xMax => Math.Max(x, x + width);
		public int yMax => Math.Max(y, y + height);
		public Vector2Int position => new Vector2Int(x, y);
		public Vector2Int size => new Vector2Int(width, height);
		public bool Contains(Vector2Int p) => p.x >= xMin && p.y >= yMin && p.x < xMax && p.y < yMax;
		public bool Overlaps(RectInt o) => o.xMin < xMax && o.xMax > xMin && o.yMin < yMax && o.yMax > yMin;
		public override string ToString() => $"(x:{x}, y:{y}, width:{width}, height:{height})";
	}

	[Serializable]
	public struct Bounds
	{
		[SerializeField] Vector3 m_Center, m_Extents;
		public Bounds(Vector3 center, Vector3 size) { m_Center = center; m_Extents = size * 0.5f; }
		public Vector3 center { get => m_Center; set => m_Center = value; }
		public Vector3 extents { get => m_Extents; set => m_Extents = value; }
		public Vector3 size { get => m_Extents * 2; set => m_Extents = value * 0.5f; }
		public Vector3 min { get => m_Center - m_Extents; set => SetMinMax(value, max); }
		public Vector3 max { get => m_Center + m_Extents; set => SetMinMax(min, value); }
		public void SetMinMax(Vector3 min, Vector3 max) { m_Extents = (max - min) * 0.5f; m_Center = min + m_Extents; }
		public void Encapsulate(Vector3 p) => SetMinMax(Vector3.Min(min, p), Vector3.Max(max, p));
		public void Encapsulate(Bounds b) { Encapsulate(b.min); Encapsulate(b.max); }
		public bool Contains(Vector3 p) { var a = min; var b = max; return p.x >= a.x && p.y >= a.y && p.z >= a.z && p.x <= b.x && p.y <= b.y && p.z <= b.z; }
		public override string ToString() => $"Center: {m_Center}, Extents: {m_Extents}";
	}
}
