using System;
using UnityEngine;

/// <summary>
/// Обещание: результат асинхронной работы, которого можно дождаться в корутине
/// (keepWaiting, пока не выполнено и не отклонено). Значение хранится как object; Then с
/// типизированным параметром приводит его к нужному типу.
/// </summary>
public class Promise : CustomYieldInstruction
{
	private enum State
	{
		Pending,
		Fulfilled,
		Rejected
	}

	private State state;
	private object value;
	private Exception error;
	private Action settled;

	public override bool keepWaiting
	{
		get { return state == State.Pending; }
	}

	public void Fulfill()
	{
		Fulfill(null);
	}

	/// <summary>
	/// Only the first settle counts; a later Fulfill or Reject is ignored.
	/// </summary>
	public void Fulfill(object value)
	{
		Settle(State.Fulfilled, value, null);
	}

	public void Reject()
	{
		Reject(null);
	}

	public void Reject(Exception e)
	{
		Settle(State.Rejected, null, e);
	}

	private void Settle(State to, object v, Exception e)
	{
		if (state != State.Pending)
		{
			return;
		}
		state = to;
		value = v;
		error = e;
		Action callbacks = settled;
		settled = null;
		if (callbacks != null)
		{
			callbacks();
		}
	}

	public static Promise Resolved()
	{
		return Resolved(null);
	}

	public static Promise Resolved(object value)
	{
		Promise p = new Promise();
		p.Fulfill(value);
		return p;
	}

	public static Promise<T> Resolved<T>(T value)
	{
		Promise<T> p = new Promise<T>();
		p.Fulfill(value);
		return p;
	}

	public static Promise Rejected(Exception e)
	{
		Promise p = new Promise();
		p.Reject(e);
		return p;
	}

	/// <summary>
	/// Fulfils once every promise is fulfilled (at once for none), rejects on the first rejection.
	/// </summary>
	public static Promise All(params Promise[] promises)
	{
		Promise all = new Promise();
		int left = promises.Length;
		if (left == 0)
		{
			all.Fulfill();
		}
		foreach (Promise p in promises)
		{
			p.Then(() =>
			{
				if (--left == 0)
				{
					all.Fulfill();
				}
			}, all.Reject);
		}
		return all;
	}

	/// <summary>
	/// Core of every Then and Catch: once this promise settles (at once if it already has), runs the
	/// matching callback and settles next with what it returns. A returned promise is waited for,
	/// null counts as done, a thrown exception rejects next. Without a rejection callback the
	/// rejection passes down the chain.
	/// </summary>
	protected P Chain<P>(P next, Func<object, object> onFulfilled, Func<Exception, object> onRejected) where P : Promise
	{
		Action run = () =>
		{
			object result;
			try
			{
				if (state == State.Fulfilled)
				{
					result = onFulfilled(value);
				}
				else if (onRejected != null)
				{
					result = onRejected(error);
				}
				else
				{
					next.Reject(error);
					return;
				}
			}
			catch (Exception e)
			{
				next.Reject(e);
				return;
			}

			Promise inner = result as Promise;
			if (inner != null)
			{
				inner.Then((Action<object>)next.Fulfill, next.Reject);
			}
			else
			{
				next.Fulfill(result);
			}
		};

		if (state == State.Pending)
		{
			settled += run;
		}
		else
		{
			run();
		}
		return next;
	}

	public Promise Then(Action onFulfilled, Action<Exception> onRejected = null)
	{
		return Chain(new Promise(), v => { onFulfilled(); return null; }, Handler(onRejected));
	}

	public Promise Then(Func<Promise> onFulfilled, Action<Exception> onRejected = null)
	{
		return Chain(new Promise(), v => onFulfilled(), Handler(onRejected));
	}

	public Promise<R> Then<R>(Func<R> onFulfilled, Action<Exception> onRejected = null)
	{
		return Chain(new Promise<R>(), v => onFulfilled(), Handler(onRejected));
	}

	public Promise Then<T>(Action<T> onFulfilled, Action<Exception> onRejected = null)
	{
		return Chain(new Promise(), v => { onFulfilled(Cast<T>(v)); return null; }, Handler(onRejected));
	}

	public Promise<R> Then<T, R>(Func<T, R> onFulfilled, Action<Exception> onRejected = null)
	{
		return Chain(new Promise<R>(), v => onFulfilled(Cast<T>(v)), Handler(onRejected));
	}

	public Promise Then<T>(Func<T, Promise> onFulfilled, Action<Exception> onRejected = null)
	{
		return Chain(new Promise(), v => onFulfilled(Cast<T>(v)), Handler(onRejected));
	}

	/// <summary>
	/// Handles a rejection and fulfils the next promise; a fulfilled value passes through.
	/// </summary>
	public Promise Catch(Action<Exception> onRejected)
	{
		return Chain(new Promise(), v => v, Handler(onRejected));
	}

	/// <summary>
	/// The callback's value replaces the rejection; a fulfilled value passes through.
	/// </summary>
	public Promise<T> Catch<T>(Func<Exception, T> onRejected)
	{
		return Chain(new Promise<T>(), v => v, e => onRejected(e));
	}

	private static Func<Exception, object> Handler(Action<Exception> onRejected)
	{
		if (onRejected == null)
		{
			return null;
		}
		return e => { onRejected(e); return null; };
	}

	protected static T Cast<T>(object v)
	{
		return v == null ? default(T) : (T)v;
	}
}
