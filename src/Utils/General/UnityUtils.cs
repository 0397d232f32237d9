using UnityEngine;

namespace Utils.General
{
	/// <summary>
	/// Unity utils.
	/// </summary>
	public static class UnityUtils
	{
		/// <summary>
		/// Screen pixels per world unit of an orthographic camera.
		/// </summary>
		public static float PixelsPerUnit(Camera camera)
		{
			return Screen.height / (2f * camera.orthographicSize);
		}

		/// <summary>
		/// Damping for an overshoot of 0..1: 0 keeps the whole move, 1 stops it; rises fast near 0.
		/// </summary>
		public static float RubberKof(float overshoot)
		{
			float rest = 1f - Mathf.Clamp01(overshoot);
			return 1f - rest * rest;
		}

		/// <summary>
		/// Rubber band: how much of an offset past the edge is kept, never more than maxOffset.
		/// E.g. an offset equal to maxOffset keeps about a third of it.
		/// </summary>
		public static float RubberDelta(float offset, float maxOffset)
		{
			if (Mathf.Approximately(maxOffset, 0f))
			{
				return 0f;
			}
			float kept = (1f - 1f / (Mathf.Abs(offset) * 0.55f / Mathf.Abs(maxOffset) + 1f)) * Mathf.Abs(maxOffset);
			return Mathf.Sign(offset) * kept;
		}

		/// <summary>
		/// True when the mouse is over the active UI object's rect.
		/// </summary>
		public static bool HitCheckMouseUI(GameObject target)
		{
			if (target == null || !target.activeInHierarchy)
			{
				return false;
			}
			RectTransform rect = target.GetComponent<RectTransform>();
			Canvas canvas = target.GetComponentInParent<Canvas>();
			return rect != null && RectTransformUtility.RectangleContainsScreenPoint(rect, Input.mousePosition, canvas != null ? canvas.worldCamera : null);
		}

		public static class Random
		{
			public static bool RandomBool()
			{
				return UnityEngine.Random.Range(0, 2) == 0;
			}
		}
	}
}
