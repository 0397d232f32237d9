/*
 * Static helpers for board tests that act on App.LevelManager.Board by grid coordinates.
 * DoSwipeImmediate swaps a cell with its neighbour in one unit direction. DoSwipeAndWait wraps
 * that swipe in a coroutine that waits until the board stops changing and fails the test if the
 * board raised OnSwipeFail meanwhile. The assertion helpers look up one cell and check its
 * contents, logging each check that passes under _TAG.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using NUnit.Framework;
using System.Linq;


namespace Test.Board
{
    public static class BoardUtility
    {
        private const string _TAG = "Test.Board.BoardUtility";

        public static void DoSwipeImmediate(int x, int y, Vector2 direction)
        {
            // Only vectors of length exactly 1 are accepted, such as Vector2.up or Vector2.right;
            // a diagonal like (1,1) has a magnitude of about 1.414 and throws.
            if (direction.magnitude != 1)
            {
                throw new ArgumentException();
            }

            // The components are truncated to int, so (4,2) with Vector2.up gives target (4,3) and
            // with Vector2.right gives (5,2).
            var x1 = x + (int) direction.x;
            var y1 = y + (int) direction.y;

            var board = App.LevelManager.Board;
            var start = board.GetCell(x, y);
            var target = board.GetCell(x1, y1);
            App.Log(_TAG, "swiping from {0} to {1}", start, target);
            board.DoSwipe(start, target);
        }

        public static YieldInstruction DoSwipeAndWait(int x, int y, Vector2 direction, bool throwIfSwipeFail = true)
        {
            // Running the coroutine on App.Instance returns a Coroutine that a test can yield on,
            // resuming only after the swipe has finished and the board has settled.
            return App.Instance.StartCoroutine(DoSwipeAndWaitCoroutine(x, y, direction, throwIfSwipeFail));
        }

        static IEnumerator DoSwipeAndWaitCoroutine(int x, int y, Vector2 direction, bool throwIfSwipeFail = true)
        {
            var board = App.LevelManager.Board;
            var swipeFail = false;
            // The lambda captures the local flag; subscribing before the swipe ensures that a
            // failure raised synchronously inside DoSwipe is also seen.
            Action swipeCallback = () => { swipeFail = true; };
            board.OnSwipeFail += swipeCallback;
            DoSwipeImmediate(x, y, direction);
            App.Log(_TAG, "waiting for board to change after swipe");
            // WaitWhile re-evaluates IsChanging every frame; the handler is removed only after
            // this wait, so late failure events from this swipe are still caught.
            yield return new WaitWhile(() => board.IsChanging);
            App.Log(_TAG, "board changed after swipe");
            board.OnSwipeFail -= swipeCallback;
            if (swipeFail)
            {
                if (throwIfSwipeFail)
                {
                    // With throwIfSwipeFail false, a failed swipe ends the coroutine without any
                    // error.
                    Assert.Fail("Swap is useless");
                }
            }
        }

        public static IEnumerator WaitFileBoardChanging()
        {
            var board = App.LevelManager.Board;
            yield return new WaitWhile(() => board.IsChanging);
        }

        public static void AssertCellHasObject(int x, int y, BoardObjectType type, int counter = -1)
        {
            var cell = App.LevelManager.Board.GetCell(x, y);
            foreach (var content in cell)
            {
                // A counter of -1 acts as a wildcard: AssertCellHasObject(0,0,Chip,0) needs a Chip
                // with Counter 0, while omitting the counter accepts any Chip.
                if (content.Type == type && (content.Counter == counter || counter == -1))
                {
                    App.Log(_TAG, "checked that object at {0}x{1} is {2} (counter {3})", x, y, type, counter);
                    // Returns on the first matching object, so duplicates in the cell do not
                    // matter.
                    return;
                }
            }

            Assert.Fail("didn't find {0} at {1}x{2} (counter {3}):\n{4}", type, x, y, counter, cell.DebugContents());
        }

        public static void AssertCellDoesntHaveObject(int x, int y, BoardObjectType type, int counter = -1)
        {
            var cell = App.LevelManager.Board.GetCell(x, y);
            foreach (var content in cell)
            {
                if (content.Type == type && (content.Counter == counter || counter == -1))
                {
                    // Assert.Fail throws, so the log line below is reached only when no object in
                    // the cell matched.
                    Assert.Fail("found {0} at {1}x{2} (counter {3})", type, x, y, counter);
                }
            }

            App.Log(_TAG, "checked that cell at {0}x{1} doesn't have {2} (counter {3})", x, y, type, counter);
        }

        public static void AssertCellEmpty(int x, int y)
        {
            var cell = App.LevelManager.Board.GetCell(x, y);
            // Floor objects are ignored, so a cell that holds only floor counts as empty.
            var flements = cell.Where(s => s.Type != BoardObjectType.Floor).ToList();
            Assert.Zero(flements.Count, "cell {0} isn't empty:\n{1}", cell, cell.DebugContents());
            App.Log(_TAG, "checked that cell at {0}x{1} is empty", x, y);
        }

        public static void AssertCellNotEmpty(int x, int y)
        {
            var cell = App.LevelManager.Board.GetCell(x, y);
            // Counterpart of AssertCellEmpty: the cell needs at least one object that is not
            // Floor.
            Assert.True(cell.Any(s => s.Type != BoardObjectType.Floor), "cell {0} is empty", cell);
            App.Log(_TAG, "checked that cell at {0}x{1} is not empty", x, y);
        }
    }
}
