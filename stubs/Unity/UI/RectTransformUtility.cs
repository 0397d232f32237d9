// Stand-in for UnityEngine.RectTransformUtility, DrivenRectTransformTracker and
// DrivenTransformProperties: real math; with no camera, world coordinates are screen pixels.
using System;

namespace UnityEngine
{
	public static class RectTransformUtility
	{
		public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint)
		{
			return cam == null ? (Vector2)worldPoint : (Vector2)cam.WorldToScreenPoint(worldPoint);
		}

		// Where the screen ray meets the rect's plane, in world space.
		public static bool ScreenPointToWorldPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector3 worldPoint)
		{
			worldPoint = screenPoint;
			if (cam == null) { Vector3 f = rect.forward; if (Mathf.Abs(f.z) < 1e-6f) return false; worldPoint.z = rect.position.z - ((screenPoint.x - rect.position.x) * f.x + (screenPoint.y - rect.position.y) * f.y) / f.z; return true; }
			Vector3 a = cam.ScreenToWorldPoint(new Vector3(screenPoint.x, screenPoint.y, 1f));
			Vector3 b = cam.ScreenToWorldPoint(new Vector3(screenPoint.x, screenPoint.y, 2f));
			Vector3 dir = b - a, n = rect.forward;
			float den = Vector3.Dot(dir, n);
			if (Mathf.Abs(den) < 1e-9f) return false;
			worldPoint = a + dir * (Vector3.Dot(rect.position - a, n) / den);
			return true;
		}

		public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
		{
			localPoint = Vector2.zero;
			Vector3 world;
			if (!ScreenPointToWorldPointInRectangle(rect, screenPoint, cam, out world)) return false;
			localPoint = rect.InverseTransformPoint(world);
			return true;
		}

		public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
		{
			Vector2 local;
			return ScreenPointToLocalPointInRectangle(rect, screenPoint, cam, out local) && rect.rect.Contains(local);
		}

		// Bounds of child's corners (and its descendants') in root's local space.
		public static Bounds CalculateRelativeRectTransformBounds(Transform root, Transform child)
		{
			RectTransform[] rects = child.GetComponentsInChildren<RectTransform>(false);
			if (rects.Length == 0) return new Bounds(Vector3.zero, Vector3.zero);
			Vector3 min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue), max = -min;
			Vector3[] corners = new Vector3[4];
			foreach (RectTransform r in rects)
			{
				r.GetWorldCorners(corners);
				foreach (Vector3 c in corners)
				{
					Vector3 p = root.InverseTransformPoint(c);
					min = Vector3.Min(min, p);
					max = Vector3.Max(max, p);
				}
			}
			Bounds b = new Bounds(min, Vector3.zero);
			b.Encapsulate(max);
			return b;
		}
	}

	[Flags]
	public enum DrivenTransformProperties
	{
		/// <summary>
		/// Only the single-axis flags exist, while Unity's enum also has Target and combined
		/// members such as AnchoredPosition, Scale, Anchors, SizeDelta and Pivot.
		/// </summary>
		None = 0, All = -1, AnchoredPositionX = 2, AnchoredPositionY = 4, AnchoredPositionZ = 8, Rotation = 16,
		ScaleX = 32, ScaleY = 64, ScaleZ = 128, AnchorMinX = 256, AnchorMinY = 512, AnchorMaxX = 1024,
		AnchorMaxY = 2048, SizeDeltaX = 4096, SizeDeltaY = 8192, PivotX = 16384, PivotY = 32768
	}

	// Marks driven properties in the editor only; at run time it does nothing.
	public struct DrivenRectTransformTracker
	{
		public void Add(Object driver, RectTransform rectTransform, DrivenTransformProperties drivenProperties) { }
		public void Clear() { }
	}
}
