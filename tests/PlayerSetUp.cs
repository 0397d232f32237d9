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
		Engine.ResourceRoots.Add(Path.Combine(Scenes.Root, "tests", "Resources"));
	}
}
