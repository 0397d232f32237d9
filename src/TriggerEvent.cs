using System;
using UnityEngine;

/// <summary>
/// Событие для шагов обучения: a turn of a level, or a popup opening.
/// </summary>
public class TriggerEvent : MonoBehaviour, ITriggerEvent
{
	public enum EventType
	{
		OnLevel,
		OnPopup
	}

	public EventType Event;
	/// <summary>
	/// OnLevel: the level number (Progress + 1) and the turn (TurnsTotal + 1) the step waits for.
	/// </summary>
	public int Level;
	public int Turn;
	/// <summary>
	/// OnPopup: the popup's type name.
	/// </summary>
	public string Popup;

	public object Data { get; private set; }

	/// <summary>
	/// A level step fires when the level opens and whenever the board settles after a turn, if that
	/// is its level and turn.
	/// </summary>
	public void AddListner(Action action)
	{
		Action onLevel = () =>
		{
			if (App.User.Progress + 1 == Level && App.LevelManager.TurnsTotal + 1 == Turn)
			{
				Data = null;
				action();
			}
		};
		switch (Event)
		{
			case EventType.OnLevel:
				App.OnLevelOpened += onLevel;
				App.OnLevelCooled += onLevel;
				break;
			case EventType.OnPopup:
				App.OnPopupOpened += popup =>
				{
					if (popup != null && popup.GetType().Name == Popup)
					{
						Data = popup;
						action();
					}
				};
				break;
		}
	}
}
