/// <summary>
/// Точка привязки RectTransform для SetAnchor
/// </summary>
public enum AnchorPresets
{
	TopLeft,
	TopCenter,
	TopRight,
	MiddleLeft,
	MiddleCenter,
	MiddleRight,
	BottomLeft,
	BottomCenter,
	BottomRight
}
