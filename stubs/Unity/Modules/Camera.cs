// Stand-in for UnityEngine.Camera: renders nothing; converts between screen and world points with
// orthographic math from its transform and Screen's size.
namespace UnityEngine
{
	public class Camera : Behaviour
	{
		public float orthographicSize = 5f;

		/// <summary>The first enabled camera tagged "MainCamera", else the first enabled one.</summary>
		public static Camera main
		{
			get
			{
				Camera any = null;
				foreach (var c in FindObjectsOfType<Camera>())
				{
					if (!c.isActiveAndEnabled) continue;
					if (c.gameObject.CompareTag("MainCamera")) return c;
					if (any == null) any = c;
				}
				return any;
			}
		}

		public int pixelWidth { get { return Screen.width; } }
		public int pixelHeight { get { return Screen.height; } }
		public float aspect { get { return (float)Screen.width / Mathf.Max(1, Screen.height); } }

		/// <summary>z is the distance in front of the camera.</summary>
		public Vector3 ScreenToWorldPoint(Vector3 s)
		{
			var local = new Vector3((s.x / pixelWidth * 2f - 1f) * orthographicSize * aspect, (s.y / pixelHeight * 2f - 1f) * orthographicSize, s.z);
			return transform.position + transform.rotation * local;
		}

		public Vector3 WorldToScreenPoint(Vector3 p)
		{
			var local = Quaternion.Inverse(transform.rotation) * (p - transform.position);
			return new Vector3((local.x / (orthographicSize * aspect) + 1f) / 2f * pixelWidth, (local.y / orthographicSize + 1f) / 2f * pixelHeight, local.z);
		}
	}
}
