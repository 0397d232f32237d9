// Stand-in for UnityEngine.Renderer, SpriteRenderer, SpriteMask, MeshRenderer, SkinnedMeshRenderer
// and SpriteMaskInteraction: nothing is drawn; they keep the values set on them.
namespace UnityEngine
{
	public class Renderer : Component
	{
		[SerializeField] bool m_Enabled = true;
		[SerializeField] Material[] m_Materials = new Material[1];
		public int sortingOrder;
		public string sortingLayerName = "Default";
		public int sortingLayerID;
		public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
		public bool isVisible { get { return m_Enabled && gameObject.activeInHierarchy; } }
		public Material sharedMaterial { get { return m_Materials.Length > 0 ? m_Materials[0] : null; } set { if (m_Materials.Length == 0) m_Materials = new Material[1]; m_Materials[0] = value; } }
		public Material material { get { return sharedMaterial; } set { sharedMaterial = value; } }
		public Material[] sharedMaterials { get { return m_Materials; } set { m_Materials = value ?? new Material[0]; } }
		public Material[] materials { get { return m_Materials; } set { sharedMaterials = value; } }

		/// <summary>A unit square (times the lossy scale) around the transform.</summary>
		public virtual Bounds bounds { get { return new Bounds(transform.position, transform.lossyScale); } }
	}

	public enum SpriteMaskInteraction { None, VisibleInsideMask, VisibleOutsideMask }

	public class SpriteRenderer : Renderer
	{
		public Sprite sprite;
		public Color color = Color.white;
		public bool flipX, flipY;
		public Vector2 size = Vector2.one;
		public SpriteMaskInteraction maskInteraction;
	}

	public class SpriteMask : Renderer
	{
		public Sprite sprite;
		public bool isCustomRangeActive;
		public int frontSortingOrder, backSortingOrder;
	}

	public class MeshRenderer : Renderer
	{
	}

	public class SkinnedMeshRenderer : Renderer
	{
	}
}
