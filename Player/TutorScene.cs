// The tutorial's level-1 step as scene "Main" holds it in the TriggerManager's "Tutor" section: a
// trigger object whose TriggerEvent says when (level 1, turn 1) and whose TriggerActionTutor says
// what TutorPanel shows and which swipe the player must make.
using UnityEngine;

public static class TutorScene
{
	/// <summary>
	/// Level 001a's top row is fixed (colours 1 0 2 0 0 3 1): the step cuts the shade open over
	/// cells 1..2 of row 6 and asks for the swap of cell 1,6 with its right neighbour, which lines up
	/// three of colour 0.
	/// </summary>
	public static void Build(GameObject tutorSection)
	{
		var existing = tutorSection.transform.Find("Tutor_Level1");
		var step = existing != null ? existing.gameObject : new GameObject("Tutor_Level1", typeof(RectTransform));
		step.transform.SetParent(tutorSection.transform, false);
		var when = step.GetComponent<TriggerEvent>() ?? step.AddComponent<TriggerEvent>();
		when.Event = TriggerEvent.EventType.OnLevel;
		when.Level = 1;
		when.Turn = 1;
		var info = (step.GetComponent<TriggerActionTutor>() ?? step.AddComponent<TriggerActionTutor>()).Step;
		info.Message.Message = "int_tutor_level1";
		info.Message.Anchor = TriggerActionTutor.MessageData.MessageAnchor.Bottom;
		info.Shade.Position = TriggerActionTutor.ShadeData.ShadePosition.Cell;
		info.Shade.UI = null;
		// Two cells wide: 200 × 1.12 = 224 units, one cell 112.
		info.Shade.Shape = Sprite.Create(new Texture2D(200, 100), new Rect(0, 0, 200, 100), new Vector2(0.5f, 0.5f));
		info.Shade.Shape.name = "TutorShape2x1";
		info.Shade.Corner = new Vector2Int(1, 6);
		info.Cancel = TriggerActionTutor.CancelAction.OnTurn;
		info.Turn.Source = new Vector2(1, 6);
		info.Turn.Direction = TriggerActionTutor.MoveData.MoveDirection.Right;
		info.Turn.Locker = false;
	}
}
