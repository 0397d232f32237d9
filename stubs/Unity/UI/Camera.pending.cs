// Pending: the smallest part of UnityEngine.Camera that the UI stand-in needs, until the Modules
// stand-in (helper "modules") lands its Camera; delete this file then.
namespace UnityEngine
{
	public class Camera : Behaviour
	{
		public bool orthographic = true;
		public float orthographicSize = 5f, fieldOfView = 60f;
		public Vector3 WorldToScreenPoint(Vector3 position) { return position; }
		public Vector3 ScreenToWorldPoint(Vector3 position) { return position; }
	}
}
