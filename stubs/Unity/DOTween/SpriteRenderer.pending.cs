// Pending: the smallest part of UnityEngine.SpriteRenderer and AudioSource that the DOTween
// stand-in needs, until the Modules stand-in (helper "modules") lands them; delete this file then.
namespace UnityEngine
{
	public class SpriteRenderer : Component { public Color color = Color.white; }
	public class AudioSource : Behaviour { public float volume = 1f; }
}
