/*
 * Three-argument Hook. Each subscriber is called in turn, and a failing one is logged by method
 * name, not rethrown.
 */
using System;

public struct Hook<T1, T2, T3>
{
	private Action<T1, T2, T3> actions;

	public void Invoke(T1 v1, T2 v2, T3 v3)
	{
		if (actions == null)
		{
			return;
		}
		Delegate[] invocationList = actions.GetInvocationList();
		foreach (Delegate @delegate in invocationList)
		{
			Action<T1, T2, T3> action = (Action<T1, T2, T3>)@delegate;
			try
			{
				action(v1, v2, v3);
			}
			catch (Exception e)
			{
				App.LogException(action.Method.Name, e);
			}
		}
	}

	public static Hook<T1, T2, T3> operator +(Hook<T1, T2, T3> hook, Action<T1, T2, T3> action)
	{
		hook.actions = (Action<T1, T2, T3>)Delegate.Combine(hook.actions, action);
		return hook;
	}

	/// <summary>
	/// Delegate.Remove takes out the last matching subscription. Removing an absent action changes
	/// nothing, and removing the only one leaves actions null.
	/// </summary>
	public static Hook<T1, T2, T3> operator -(Hook<T1, T2, T3> hook, Action<T1, T2, T3> action)
	{
		hook.actions = (Action<T1, T2, T3>)Delegate.Remove(hook.actions, action);
		return hook;
	}
}
