// Stand-in for uGUI's layout (UnityEngine.UI.LayoutGroup, GridLayoutGroup, LayoutRebuilder) and
// UnityEngine.RectOffset: a grid places its active children into cells each frame and on rebuild.
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine
{
	[Serializable]
	public class RectOffset
	{
		public int left, right, top, bottom;
		public RectOffset() { }
		public RectOffset(int left, int right, int top, int bottom) { this.left = left; this.right = right; this.top = top; this.bottom = bottom; }
		public int horizontal { get { return left + right; } }
		public int vertical { get { return top + bottom; } }
	}
}

namespace UnityEngine.UI
{
	[RequireComponent(typeof(RectTransform))]
	public abstract class LayoutGroup : UIBehaviour
	{
		[SerializeField] protected RectOffset m_Padding = new RectOffset();
		public RectOffset padding { get { return m_Padding; } set { m_Padding = value; } }
		public RectTransform rectTransform { get { return transform as RectTransform; } }
		protected List<RectTransform> Children()
		{
			var list = new List<RectTransform>();
			for (int i = 0; i < transform.childCount; i++)
			{
				RectTransform c = transform.GetChild(i) as RectTransform;
				// Every active child is laid out, while Unity's LayoutGroup also skips children
				// whose ILayoutIgnorer sets ignoreLayout.
				if (c != null && c.gameObject.activeInHierarchy) list.Add(c);
			}
			return list;
		}
		public abstract void SetLayout();
		// Unity lays out dirty groups before drawing; here every frame, in LateUpdate.
		protected virtual void LateUpdate() { SetLayout(); }
	}

	public class GridLayoutGroup : LayoutGroup
	{
		public enum Constraint { Flexible, FixedColumnCount, FixedRowCount }
		public Vector2 cellSize = new Vector2(100, 100);
		public Vector2 spacing;
		public Constraint constraint;
		public int constraintCount = 2;

		// Rows left to right from the top-left corner.
		public override void SetLayout()
		{
			// There is no startCorner, startAxis or childAlignment, so the grid never shifts or
			// centres in its rect as Unity's can.
			List<RectTransform> children = Children();
			int columns;
			if (constraint == Constraint.FixedColumnCount) columns = constraintCount;
			else if (constraint == Constraint.FixedRowCount) columns = Mathf.CeilToInt(children.Count / (float)Mathf.Max(1, constraintCount));
			else columns = Mathf.FloorToInt((rectTransform.rect.width - padding.horizontal + spacing.x + 0.001f) / (cellSize.x + spacing.x));
			columns = Mathf.Max(1, columns);
			for (int i = 0; i < children.Count; i++)
			{
				RectTransform c = children[i];
				int col = i % columns, row = i / columns;
				c.anchorMin = c.anchorMax = new Vector2(0, 1);
				c.sizeDelta = cellSize;
				c.anchoredPosition = new Vector2(
					padding.left + col * (cellSize.x + spacing.x) + c.pivot.x * cellSize.x,
					-(padding.top + row * (cellSize.y + spacing.y) + (1 - c.pivot.y) * cellSize.y));
			}
		}
	}

	public static class LayoutRebuilder
	{
		public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
		{
			if (layoutRoot == null) return;
			foreach (LayoutGroup g in layoutRoot.GetComponentsInChildren<LayoutGroup>())
				if (g.isActiveAndEnabled) g.SetLayout();
		}
	}
}
