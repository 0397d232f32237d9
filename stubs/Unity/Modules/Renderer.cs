// Stand-in for UnityEngine.Renderer, SpriteRenderer, SpriteMask, MeshRenderer and
// SkinnedMeshRenderer: nothing is drawn; they keep the values set on them.
namespace UnityEngine
{
	public class Renderer : Component
	{
		[SerializeField] bool m_Enabled = true;
		[SerializeField] Material m_Material;
		public int sortingOrder;
		public string sortingLayerName = "Default";
		public int sortingLayerID;
		public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
		public Material sharedMaterial { get { return m_Material; } set { m_Material = value; } }
		public Material material { get { return m_Material; } set { m_Material = value; } }
	}

	public class SpriteRenderer : Renderer
	{
		public Sprite sprite;
		public Color color = Color.white;
	}

	public class SpriteMask : Renderer
	{
	}

	public class MeshRenderer : Renderer
	{
	}

	public class SkinnedMeshRenderer : Renderer
	{
	}
}
