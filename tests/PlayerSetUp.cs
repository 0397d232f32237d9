using System.IO;
using NUnit.Framework;
using UnityEngine.StandIn;

/// <summary>Does the Player's part before any test: scene "Main" as the Player builds it, and the tests' Resources.</summary>
[SetUpFixture]
public class PlayerSetUp
{
	[OneTimeSetUp]
	public void SetUp()
	{
		Scenes.DataPath = Path.Combine(Path.GetTempPath(), "game-tests-" + System.Guid.NewGuid().ToString("N"));
		Scenes.Setup();
		// The device's saved player, as the editor's play tests found one: past level 6, where the
		// level's hammer booster is active (tests that need a level by progress set it).
		UnityEngine.PlayerPrefs.SetString(SaveTask.LOCAL_SAVE_KEY, "{\"Progress\":6}");
		Engine.ResourceRoots.Add(Path.Combine(Scenes.Root, "tests", "Resources"));
	}
}
