/*
 * Drives the tutorial's TutorPanel with simulated touches and checks which steps end. Each test
 * records the names sent through App.OnTutorStepEnd and removes its handler in a finally block, so
 * a failed assert leaves no handler behind for later tests. The first test also switches the Tutor
 * section back off there. Swipe presses, moves and releases a frame apart, then waits half a
 * second for the board to react.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using NUnit.Framework;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.TestTools;

/// <summary>The tutorial: level 1's first step shows at turn 1, takes only the swipe it asks for, and ends when that swipe plays.</summary>
public class TutorTests : JobTest
{
	[UnityTest]
	public IEnumerator Tutor_Level1StepTakesOnlyItsSwipe()
	{
		// The tests' start switches the tutorial off (NoTutorial), as a bot run does; a player has it on.
		App.TriggerManager.SetSectionActive("Tutor", true);
		var ended = new List<string>();
		Action<string> onEnd = ended.Add;
		App.OnTutorStepEnd += onEnd;
		try
		{
			yield return OpenLevelByProgress(0);
			var panel = App.UI.Get<TutorPanel>();
			yield return new WaitUntil(() => panel.IsShow && App.LevelManager.Board.IsInteractable && !App.LevelManager.Board.IsChanging);
			var step = App.TriggerManager.GetTutorEvents().First(e => e.Level == 1 && e.Turn == 1).GetComponent<TriggerActionTutor>().Step;
			Assert.AreNotEqual(Vector2.zero, step.Turn.Source, "the level-1 step asks for no swipe");
			var board = App.LevelManager.Board;
			var from = board.GetCell((int)step.Turn.Source.x, (int)step.Turn.Source.y);
			// The array is indexed by log2 of the direction, which holds for directions 1, 2, 4
			// and 8: a Direction of 4 gives index 2, the cell below.
			var to = new[] { from.Top, from.Right, from.Bottom, from.Left }[(int)Math.Log((int)step.Turn.Direction, 2)];
			int swipes = 0, turns = App.LevelManager.Turns;
			Action onSwipe = () => swipes++;
			board.OnSwipe += onSwipe;

			// A swipe two cells under the source is not the step's swipe, so the board must not
			// report it.
			yield return Swipe(from.Bottom.Bottom, from.Bottom.Bottom.Bottom);
			Assert.AreEqual(0, swipes, "a swipe the step does not ask for was taken");
			yield return Swipe(from, to);
			yield return new WaitUntil(() => !panel.IsShow && !board.IsChanging);
			board.OnSwipe -= onSwipe;
			Assert.AreEqual(1, swipes);
			// A played swipe uses one turn, so the count drops from turns to turns - 1.
			Assert.AreEqual(turns - 1, App.LevelManager.Turns, "the step's swipe did not play as a turn");
			CollectionAssert.AreEqual(new[] { "Tutor_Level1" }, ended, "the step did not end once");
		}
		finally
		{
			App.OnTutorStepEnd -= onEnd;
			App.TriggerManager.SetSectionActive("Tutor", false);
		}
	}

	[UnityTest]
	public IEnumerator Tutor_OnClickStepWaitsForAPressInItsHole()
	{
		yield return OnTheMap();
		var ended = new List<string>();
		Action<string> onEnd = ended.Add;
		App.OnTutorStepEnd += onEnd;
		var panel = App.UI.Get<TutorPanel>();
		try
		{
			panel.Open(new TriggerActionTutor.Info
			{
				Name = "Tip_StartPanel",
				Shade = new TriggerActionTutor.ShadeData
				{
					Position = TriggerActionTutor.ShadeData.ShadePosition.UI,
					UI = App.UI.Get<StartPanel>().GetComponent<RectTransform>(),
					Shape = Sprite.Create(new Texture2D(100, 100), new Rect(0, 0, 100, 100), new Vector2(0.5f, 0.5f))
				},
				Message = new TriggerActionTutor.MessageData { Message = "int_tip_booster_lock", Anchor = TriggerActionTutor.MessageData.MessageAnchor.Top },
				Cancel = TriggerActionTutor.CancelAction.OnClick
			});
			// A second with no input must leave the step running, since an OnClick step ends only
			// on a click.
			yield return new WaitForSeconds(1);
			Assert.IsEmpty(ended, "the step ended without a click");
			// The stand-in's shape is not readable: any press inside the hole's rect ends the step.
			var hole = RectTransformUtility.WorldToScreenPoint(Camera.main, panel.ShadeMask.transform.position);
			Device.Press(hole);
			yield return null;
			yield return null;
			Device.Release(hole);
			CollectionAssert.AreEqual(new[] { "Tip_StartPanel" }, ended, "the press in the hole did not end the step");
		}
		finally
		{
			App.OnTutorStepEnd -= onEnd;
		}
	}

	/// <summary>A finger from one cell's centre to another's, a frame apart.</summary>
	static IEnumerator Swipe(Cell from, Cell to)
	{
		// A cell's Position is local to its board, so it goes to world space through the board's
		// transform and then to screen pixels through the main camera.
		Func<Cell, Vector2> screen = c => Camera.main.WorldToScreenPoint(c.Board.transform.TransformPoint(c.Position));
		Device.Press(screen(from));
		yield return null;
		Device.Move(screen(to));
		yield return null;
		Device.Release(screen(to));
		yield return new WaitForSeconds(0.5f);
	}
}
