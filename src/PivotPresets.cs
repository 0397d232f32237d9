/// <summary>
/// Пивот RectTransform для SetPivot
/// </summary>
public enum PivotPresets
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
