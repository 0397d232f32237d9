/*
 * Play-mode board tests that each open a draft level by path, act through BoardUtility swipes or
 * the level panel's booster, then wait for the board to settle or for a fixed delay. Each then
 * asserts on cell contents or UI state and exits the level. Swipes made with DoSwipeAndWait also
 * fail the test when the board reports the swipe as failed. The rocket tests raise the user's
 * Booster_Hammer amount around their actions and find the launched rocket by its clone name under
 * the level panel.
 */
using System;
using System.Collections;
using NUnit.Framework;
using UnityEngine;
using UnityEngine.TestTools;
using System.Linq;

namespace Test.Board
{
    public class BasicBoardTests : TestBase
    {
        [UnityTest]
        public IEnumerator BasicSwipe()
        {
            yield return OpenLevelFromPath("DraftLevels/bug_tests/basic");
            // Vector2.up gives target (4,3), so cells (4,2) and (4,3) swap; afterwards (0,0) must
            // hold a Chip whose Counter is exactly 0.
            yield return BoardUtility.DoSwipeAndWait(4, 2, Vector2.up);
            BoardUtility.AssertCellHasObject(0, 0, BoardObjectType.Chip, 0);
            yield return ExitLevel();
        }

        [UnityTest]
        public IEnumerator DoubleMissle_DestroysThreeTargets()
        {
            yield return OpenLevelFromPath("DraftLevels/bug_tests/double_missile");
            // Swiping right swaps (4,4) with (5,4); both cells and cells (3,8), (4,8) and (5,8)
            // must then hold nothing but Floor.
            yield return BoardUtility.DoSwipeAndWait(4, 4, Vector2.right);
            BoardUtility.AssertCellEmpty(4, 4);
            BoardUtility.AssertCellEmpty(5, 4);
            BoardUtility.AssertCellEmpty(3, 8);
            BoardUtility.AssertCellEmpty(4, 8);
            BoardUtility.AssertCellEmpty(5, 8);
            yield return ExitLevel();
        }

        [UnityTest]
        public IEnumerator Color_RemovesMatch()
        {
            yield return OpenLevelFromPath("DraftLevels/bug_tests/simple_color");
            yield return BoardUtility.DoSwipeAndWait(4, 4, Vector2.right);
            // Unlike the other swipe tests, the cells are checked only after a further fixed
            // 2-second delay once the board has stopped changing.
            yield return new WaitForSeconds(2.0f);
            BoardUtility.AssertCellEmpty(4, 4);
            BoardUtility.AssertCellEmpty(5, 4);
            yield return ExitLevel();
        }

        [UnityTest]
        public IEnumerator Oil_DoesntGrowUntilBoardCalmed()
        {
            yield return OpenLevelFromPath("DraftLevels/bug_tests/premature_oil_grow");
            // The immediate swipe returns at once, so the loop below can inspect the cell on every
            // frame while the board is still changing; a failed swipe is not detected here.
            BoardUtility.DoSwipeImmediate(4, 6, Vector2.up);
            // The do-while checks the cell at least once, even if the board is already calm, and
            // then once per frame until IsChanging turns false.
            do
            {
                BoardUtility.AssertCellDoesntHaveObject(4, 6, BoardObjectType.Sand);
                yield return null;
            } while (App.LevelManager.Board.IsChanging);
            yield return ExitLevel();
        }

        [UnityTest]
        public IEnumerator Rocket_DoesntStrikeDestroyedOil()
        {
            yield return OpenLevelFromPath("DraftLevels/bug_tests/premature_oil_grow");
            // Same level and swipe as the oil test above, but the check runs only after the board
            // settles: (8,8) must then be empty.
            yield return BoardUtility.DoSwipeAndWait(4, 6, Vector2.up);
            BoardUtility.AssertCellEmpty(8, 8);
            yield return ExitLevel();
        }

        [UnityTest]
        public IEnumerator MrRocket_DestroyedDuringLevelChange()
        {
            ResetTimeScale();
            // One hammer is granted before the level opens and taken back once the rocket has been
            // sent, which restores the user's previous amount.
            App.User.GetItem("Booster_Hammer").Amount += 1;
            yield return OpenLevelFromPath("DraftLevels/bug_tests/basic");
            var levelPanel = App.UI.Get<LevelPanel>();
            levelPanel.LevelPanelBooster.TakeOff();
            var board = App.LevelManager.Board;
            var cell = board.GetCell(5, 5);
            // First throws if cell (5,5) holds no Floor object, so the level must have a floor
            // there.
            var floor = cell.First(x => x.Type == BoardObjectType.Floor);
            levelPanel.LevelPanelBooster.Fly(floor.transform, cell);
            App.User.GetItem("Booster_Hammer").Amount -= 1;
            yield return new WaitForSeconds(1.0f);
            // The rocket is detected only by the clone name "BoosterRocket(Clone)" among the level
            // panel's direct children.
            Assert.IsNotNull(levelPanel.transform.Find("BoosterRocket(Clone)"), "booster rocket should launch");
            yield return ExitLevel();
            App.Log(this, "MrRocket_DestroyedDuringLevelChange returned to map, switching to another level");
            // Reopening the same level serves as the level change; the levelPanel reference
            // obtained before ExitLevel is checked again afterwards.
            yield return OpenLevelFromPath("DraftLevels/bug_tests/basic");
            yield return new WaitForSeconds(0.1f);
            Assert.IsNull(levelPanel.transform.Find("BoosterRocket(Clone)"),
                "booster rocket should disappear after level change");
            yield return ExitLevel();
        }

        [UnityTest]
        public IEnumerator Shuffle_And_Areas_185()
        {
            yield return OpenLevelFromPath("DraftLevels/bug_tests/fix-185");
            // Where is lazy, so the chip list is built when the foreach runs, after the level has
            // loaded.
            var chips = App.LevelManager.Board.Objects.Where(o => o.Type == BoardObjectType.Chip);
            foreach (var chip in chips)
            {
                // Right after loading, no chip may sit in a cell for which FindMatch returns a
                // match.
                Assert.IsNull(chip.Board.FindMatch(chip.Cell));
            }
            yield return ExitLevel();
        }

        [UnityTest]
        public IEnumerator MrRocket_TakeOffToIdle()
        {
            App.User.GetItem("Booster_Hammer").Amount += 1;
            yield return OpenLevelFromPath("DraftLevels/bug_tests/basic");
            var levelPanel = App.UI.Get<LevelPanel>();
            levelPanel.LevelPanelBooster.TakeOff();
            yield return new WaitForSeconds(1.0f);
            // Reads the name of the first clip playing on animator layer 0; indexing [0] throws if
            // that layer is playing no clip.
            var currentState = levelPanel.LevelPanelBooster.Animator.GetCurrentAnimatorClipInfo(0)[0].clip.name;
            Assert.IsFalse(currentState == "Idle", "Booster animation is Idle");
            // After TakeOff and one second the booster must not be Idle; clicking it must bring it
            // back to Idle within a second.
            levelPanel.LevelPanelBooster.OnClick();
            yield return new WaitForSeconds(1.0f);
            currentState = levelPanel.LevelPanelBooster.Animator.GetCurrentAnimatorClipInfo(0)[0].clip.name;
            Assert.IsTrue(currentState == "Idle", "Booster animation not Idle, animation is " + currentState);
            yield return ExitLevel();
        }
    }
}
