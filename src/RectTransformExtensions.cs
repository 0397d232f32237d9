using UnityEngine;

public static class RectTransformExtensions
{
	/// <summary>
	/// Sets both anchors to one corner, edge middle or centre and places the anchored position at
	/// (offsetX, offsetY) from it.
	/// </summary>
	public static void SetAnchor(this RectTransform source, AnchorPresets preset, float offsetX = 0f, float offsetY = 0f)
	{
		Vector2 anchor = Point((int)preset);
		source.anchorMin = anchor;
		source.anchorMax = anchor;
		source.anchoredPosition = new Vector2(offsetX, offsetY);
	}

	public static void SetPivot(this RectTransform source, PivotPresets preset)
	{
		source.pivot = Point((int)preset);
	}

	/// <summary>
	/// Presets run row by row from the top left: index 0 is (0, 1), index 8 is (1, 0).
	/// </summary>
	private static Vector2 Point(int index)
	{
		return new Vector2((index % 3) * 0.5f, 1f - (index / 3) * 0.5f);
	}
}
