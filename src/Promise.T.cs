using System;

/// <summary>
/// Обещание со значением типа T: Then с одним параметром получает значение уже типизированным.
/// </summary>
public class Promise<T> : Promise
{
	public void Fulfill(T value)
	{
		base.Fulfill(value);
	}

	public Promise Then(Action<T> onFulfilled, Action<Exception> onRejected = null)
	{
		return base.Then<T>(onFulfilled, onRejected);
	}

	public Promise<R> Then<R>(Func<T, R> onFulfilled, Action<Exception> onRejected = null)
	{
		return base.Then<T, R>(onFulfilled, onRejected);
	}

	public Promise Then(Func<T, Promise> onFulfilled, Action<Exception> onRejected = null)
	{
		return base.Then<T>(onFulfilled, onRejected);
	}
}
