using System;

/// <summary>
/// Событие триггера: calls the listener each time it happens; Data tells the conditions what
/// happened (null when there is nothing to tell).
/// </summary>
public interface ITriggerEvent
{
	object Data { get; }
	void AddListner(Action action);
}
