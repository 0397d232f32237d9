/*
 * A struct-based multicast event with one argument. Subscribers added with + run in order, and an
 * exception from one is logged under its method name without stopping the rest.
 */
using System;

public struct Hook<T>
{
	private Action<T> actions;

	public void Invoke(T value)
	{
		if (actions == null)
		{
			return;
		}
		Delegate[] invocationList = actions.GetInvocationList();
		foreach (Delegate @delegate in invocationList)
		{
			Action<T> action = (Action<T>)@delegate;
			try
			{
				action(value);
			}
			catch (Exception e)
			{
				App.LogException(action.Method.Name, e);
			}
		}
	}

	public static Hook<T> operator +(Hook<T> hook, Action<T> action)
	{
		hook.actions = (Action<T>)Delegate.Combine(hook.actions, action);
		return hook;
	}

	public static Hook<T> operator -(Hook<T> hook, Action<T> action)
	{
		hook.actions = (Action<T>)Delegate.Remove(hook.actions, action);
		return hook;
	}
}
