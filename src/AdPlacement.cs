/// <summary>
/// Место показа рекламы; AdManager.PlacementToString даёт имя для SDK
/// </summary>
public enum AdPlacement
{
	QuestPanel,
	StartPopup,
	LosePopup,
	LifePopup
}
