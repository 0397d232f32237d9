using System;
using UnityEngine;

/// <summary>
/// Шаг обучения: shows its step through TutorPanel. The step's name is the trigger's ID, the one
/// the trackers report.
/// </summary>
public class TriggerActionTutor : MonoBehaviour, ITriggerAction
{
	[Serializable]
	public class Info
	{
		public string Name;
		public ShadeData Shade = new ShadeData();
		public MessageData Message = new MessageData();
		public CancelAction Cancel;
		public MoveData Turn = new MoveData();
	}

	/// <summary>
	/// Затемнение с вырезом: over a UI element, over board cells (Corner, in cells), or the whole
	/// screen. Shape is the cut-out's sprite, stretched by ShapeScale.
	/// </summary>
	[Serializable]
	public class ShadeData
	{
		public enum ShadePosition
		{
			Fullscreen,
			UI,
			Cell
		}

		public ShadePosition Position;
		public RectTransform UI;
		public Sprite Shape;
		public Vector2 ShapeScale = Vector2.one;
		public Vector2Int Corner;
	}

	[Serializable]
	public class MessageData
	{
		public enum MessageAnchor
		{
			Center,
			Top,
			Bottom,
			Left,
			Right
		}

		/// <summary>
		/// Locale key of the hint.
		/// </summary>
		public string Message;
		public MessageAnchor Anchor;
		public float Offset;
	}

	public enum CancelAction
	{
		None,
		OnClick,
		OnTurn,
		OnHammerUse,
		OnButton
	}

	/// <summary>
	/// Обязательный ход: from Source into the neighbours named by Direction; Locker keeps input
	/// locked after the step.
	/// </summary>
	[Serializable]
	public class MoveData
	{
		[Flags]
		public enum MoveDirection
		{
			None = 0,
			Top = 1,
			Right = 2,
			Bottom = 4,
			Left = 8
		}

		public Vector2 Source;
		public MoveDirection Direction;
		public bool Locker;
	}

	public Info Step = new Info();

	public void Invoke(Trigger trigger, ITriggerEvent triggerEvent)
	{
		Step.Name = name;
		App.UI.Get<TutorPanel>().Open(Step);
	}
}
