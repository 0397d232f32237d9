using NUnit.Framework;
using System.Collections;

using UnityEngine;
using UnityEngine.TestTools;

namespace Test.Board {
	public class MatchFXTests : TestBase {

    public MatchFXTests() : base() {}

		/// <summary>
		/// Match FX is a child named exactly "MatchFX" on the cell's solid chip; both helpers fail
		/// if the chip or that child is missing.
		/// </summary>
		void AssertShowsMatchFX(int x, int y) {
			App.Log(this, $"checking match FX shown on cell {x}x{y}");

			var board = App.LevelManager.Board;
			var cell = board.GetCell(x, y);
			var chip = cell.Solid;
			Assert.IsNotNull(chip, $"solid not found on cell {cell}");

			// find the MatchFX object
			var matchFX = chip.transform.Find("MatchFX");
			Assert.IsNotNull(matchFX, $"matchFX not found on chip {chip}");
			Assert.IsTrue(matchFX.gameObject.activeSelf, $"matchFX is not active on chip {chip}");
		}

		void AssertDoesntShowMatchFX(int x, int y) {
			App.Log(this, $"checking match FX not shown on cell {x}x{y}");

			var board = App.LevelManager.Board;
			var cell = board.GetCell(x, y);
			var chip = cell.Solid;
			Assert.IsNotNull(chip, $"solid not found on cell {cell}");

			// find the MatchFX object
			var matchFX = chip.transform.Find("MatchFX");
			Assert.IsNotNull(matchFX, $"matchFX not found on chip {chip}");
			Assert.IsFalse(matchFX.gameObject.activeSelf, $"matchFX is active on chip {chip}");
		}

		[UnityTest]
		public IEnumerator IncompleteChips_DontShowFMatchFX() {

			yield return OpenLevelFromPath("DraftLevels/bug_tests/complete_chip_animation");

			Board.BoardUtility.DoSwipeImmediate(4, 2, Vector2.up);

			// Short enough to sample the board before the pending explosion finishes on row 2.
			yield return new WaitForSeconds(0.3f);

			// these ones are not completely destroyed,
			// but will be in the next step
			for (int x = 3; x <= 5; x++) {
				AssertDoesntShowMatchFX(x, 2);
			}

			yield return ExitLevel();
		}

		[UnityTest]
		public IEnumerator NotTargetedChips_ShowMatchFx() {

			// Later waits scale by Time.timeScale, so the scale is reset first to make 0.3 s a
			// known value.
			ResetTimeScale();
			yield return OpenLevelFromPath("DraftLevels/bug_tests/complete_chip_animation");

			// swipe a chip that will destroyed next step
			Board.BoardUtility.DoSwipeImmediate(4, 2, Vector2.up);
			yield return new WaitForSeconds(0.3f*Time.timeScale);

			// these are targeted and not completed yet, but will
			// become when they are exploded
			for (int x = 3; x <= 5; x++) {
				AssertShowsMatchFX(x, 3);
			}

      // Lets the board settle before exiting so the exit does not interrupt a running cascade.
      yield return BoardUtility.WaitFileBoardChanging();
			yield return null;

			yield return ExitLevel();
		}

		[UnityTest]
		public IEnumerator CompleteChips_ShowMatchFX() {
			ResetTimeScale();
			yield return OpenLevelFromPath("DraftLevels/bug_tests/complete_chip_animation");

			// The first swipe must fully resolve so the second acts on the rebuilt board.
			yield return Board.BoardUtility.DoSwipeAndWait(4, 2, Vector2.up);

			// swipe a chip that will destroyed next step
			Board.BoardUtility.DoSwipeImmediate(4, 5, Vector2.up);
			yield return new WaitForSeconds(0.3f);

			// check the columns produced after the explosion
			for (int x = 3; x <= 5; x++) {
				for (int y = 5; y <= 6; y++) {
					AssertShowsMatchFX(x, y);
				}
			}

			yield return ExitLevel();
		}
	}
}
