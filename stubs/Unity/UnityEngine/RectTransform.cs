// Stand-in for UnityEngine.RectTransform: anchors, pivot, size; 1 UI unit = 1 world unit.
using System;

namespace UnityEngine
{
	public class RectTransform : Transform
	{
		internal Vector2 m_AnchorMin = new Vector2(0.5f, 0.5f), m_AnchorMax = new Vector2(0.5f, 0.5f), m_Anchored, m_SizeDelta = new Vector2(100, 100), m_Pivot = new Vector2(0.5f, 0.5f);

		public Vector2 anchorMin { get => m_AnchorMin; set => m_AnchorMin = value; }
		public Vector2 anchorMax { get => m_AnchorMax; set => m_AnchorMax = value; }
		public Vector2 anchoredPosition { get => m_Anchored; set => m_Anchored = value; }
		public Vector2 sizeDelta { get => m_SizeDelta; set => m_SizeDelta = value; }
		public Vector2 pivot { get => m_Pivot; set => m_Pivot = value; }

		Rect ParentRect => m_Parent is RectTransform p ? p.rect : new Rect(0, 0, 0, 0);
		// Where anchoredPosition is measured from, in the parent's local space.
		Vector2 Reference { get { var r = ParentRect; return r.min + Vector2.Scale(r.size, m_AnchorMin + Vector2.Scale(m_AnchorMax - m_AnchorMin, m_Pivot)); } }

		public override Vector3 localPosition
		{
			get { var r = Reference + m_Anchored; return new Vector3(r.x, r.y, m_LocalPosition.z); }
			set { m_Anchored = (Vector2)value - Reference; m_LocalPosition.z = value.z; }
		}

		public Rect rect
		{
			get
			{
				var size = Vector2.Scale(ParentRect.size, m_AnchorMax - m_AnchorMin) + m_SizeDelta;
				return new Rect(-Vector2.Scale(m_Pivot, size), size);
			}
		}
		public Vector2 offsetMin
		{
			get => m_Anchored - Vector2.Scale(m_SizeDelta, m_Pivot);
			set { var d = value - offsetMin; m_SizeDelta -= d; m_Anchored += Vector2.Scale(d, Vector2.one - m_Pivot); }
		}
		public Vector2 offsetMax
		{
			get => m_Anchored + Vector2.Scale(m_SizeDelta, Vector2.one - m_Pivot);
			set { var d = value - offsetMax; m_SizeDelta += d; m_Anchored += Vector2.Scale(d, m_Pivot); }
		}

		/// <summary>
		/// It writes four entries without checking the array, so a null or shorter array throws
		/// here. Unity's GetLocalCorners and GetWorldCorners log an error and return instead.
		/// </summary>
		public void GetLocalCorners(Vector3[] corners)
		{
			var r = rect;
			corners[0] = new Vector3(r.xMin, r.yMin); corners[1] = new Vector3(r.xMin, r.yMax);
			corners[2] = new Vector3(r.xMax, r.yMax); corners[3] = new Vector3(r.xMax, r.yMin);
		}
		public void GetWorldCorners(Vector3[] corners)
		{
			GetLocalCorners(corners);
			for (int i = 0; i < 4; i++) corners[i] = TransformPoint(corners[i]);
		}

		internal void CopyRect(RectTransform b)
		{
			b.m_AnchorMin = m_AnchorMin; b.m_AnchorMax = m_AnchorMax; b.m_Anchored = m_Anchored; b.m_SizeDelta = m_SizeDelta; b.m_Pivot = m_Pivot;
		}
	}
}
