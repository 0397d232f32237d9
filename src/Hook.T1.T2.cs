/*
 * Two-argument Hook that keeps subscribers apart: each call runs in its own try block, so an
 * exception is logged and the loop goes on.
 */
using System;

public struct Hook<T1, T2>
{
	private Action<T1, T2> actions;

	public void Invoke(T1 v1, T2 v2)
	{
		if (actions == null)
		{
			return;
		}
		// Walking the invocation list, instead of calling the combined delegate, is what lets each
		// subscriber fail alone.
		Delegate[] invocationList = actions.GetInvocationList();
		foreach (Delegate @delegate in invocationList)
		{
			Action<T1, T2> action = (Action<T1, T2>)@delegate;
			try
			{
				action(v1, v2);
			}
			catch (Exception e)
			{
				App.LogException(action.Method.Name, e);
			}
		}
	}

	public static Hook<T1, T2> operator +(Hook<T1, T2> hook, Action<T1, T2> action)
	{
		hook.actions = (Action<T1, T2>)Delegate.Combine(hook.actions, action);
		return hook;
	}

	public static Hook<T1, T2> operator -(Hook<T1, T2> hook, Action<T1, T2> action)
	{
		hook.actions = (Action<T1, T2>)Delegate.Remove(hook.actions, action);
		return hook;
	}
}
