/// <summary>
/// Режим уровня. LevelManager keeps it as its CloseMode: a level is in normal play while no close
/// mode is set.
/// </summary>
public static class LevelMode
{
	public const LevelManager.CloseMode Normal = LevelManager.CloseMode.None;
}
