/*
 * Four-argument form of Hook. Invoke calls each subscribed delegate on its own with the same four
 * values and logs any exception, so the remaining subscribers still run.
 */
using System;

public struct Hook<T1, T2, T3, T4>
{
	private Action<T1, T2, T3, T4> actions;

	public void Invoke(T1 v1, T2 v2, T3 v3, T4 v4)
	{
		if (actions == null)
		{
			return;
		}
		Delegate[] invocationList = actions.GetInvocationList();
		foreach (Delegate @delegate in invocationList)
		{
			Action<T1, T2, T3, T4> action = (Action<T1, T2, T3, T4>)@delegate;
			try
			{
				action(v1, v2, v3, v4);
			}
			catch (Exception e)
			{
				App.LogException(action.Method.Name, e);
			}
		}
	}

	/// <summary>
	/// Changes a copy of the struct, so callers must store the result back, as in hook += action.
	/// </summary>
	public static Hook<T1, T2, T3, T4> operator +(Hook<T1, T2, T3, T4> hook, Action<T1, T2, T3, T4> action)
	{
		hook.actions = (Action<T1, T2, T3, T4>)Delegate.Combine(hook.actions, action);
		return hook;
	}

	public static Hook<T1, T2, T3, T4> operator -(Hook<T1, T2, T3, T4> hook, Action<T1, T2, T3, T4> action)
	{
		hook.actions = (Action<T1, T2, T3, T4>)Delegate.Remove(hook.actions, action);
		return hook;
	}
}
