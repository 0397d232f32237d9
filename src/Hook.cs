/*
 * Parameterless multicast hook stored as a struct. + and - return a new value that must be stored
 * back.
 */
using System;

public struct Hook
{
	private Action actions;

	public void Invoke()
	{
		// An empty hook, with actions null, does nothing.
		if (actions == null)
		{
			return;
		}
		Delegate[] invocationList = actions.GetInvocationList();
		foreach (Delegate @delegate in invocationList)
		{
			Action action = (Action)@delegate;
			try
			{
				action();
			}
			catch (Exception e)
			{
				App.LogException(action.Method.Name, e);
			}
		}
	}

	public static Hook operator +(Hook hook, Action action)
	{
		hook.actions = (Action)Delegate.Combine(hook.actions, action);
		return hook;
	}

	public static Hook operator -(Hook hook, Action action)
	{
		hook.actions = (Action)Delegate.Remove(hook.actions, action);
		return hook;
	}
}
