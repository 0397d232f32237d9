// What scene "Main" holds for a level beyond blank references: the level panels' parts.
using UnityEngine;

public static class LevelScene
{
	/// <summary>Fills the level's panels under the UI root.</summary>
	public static void Build(GameObject ui)
	{
	}
}
