/*
 * Checks the Promise rules the rest of the code relies on: a promise settles once, values and
 * errors pass down a Then chain, a returned promise is waited on, and All joins promises.
 */
using System;
using System.Collections.Generic;
using NUnit.Framework;

/// <summary>The Promise rules every task and manager chain rests on.</summary>
[Order(1)] // before the level-playing fixtures, whose level flow may leave the app off the map
public class PromiseRules
{
	[Test]
	public void Chain_SettlesOnceAndCarriesValuesAndErrors()
	{
		var log = new List<string>();
		var first = new Promise();
		var inner = new Promise();
		first.Then<int, int>(x => x + 1)
			.Then<int, Promise>(x => { log.Add("value " + x); return inner; })
			.Then(() => { throw new InvalidOperationException("thrown"); })
			.Then(() => log.Add("skipped"))
			.Catch(e => log.Add("caught " + e.Message))
			.Then(() => log.Add("recovered"));
		// 1 becomes 2, which is logged, and the chain then waits on inner, so the late Reject must
		// change nothing.
		first.Fulfill(1);
		first.Reject(new Exception("late"));
		Assert.AreEqual(new[] { "value 2" }, log, "a returned promise is waited for");
		// The throw skips the next Then, reaches Catch, and the chain goes on after it.
		inner.Fulfill();
		inner.Reject(new Exception("late"));
		Assert.AreEqual(new[] { "value 2", "caught thrown", "recovered" }, log);
		int again = 0;
		first.Then<int>(x => again = x);
		Assert.AreEqual(1, again, "the late reject was ignored");
	}

	[Test]
	public void All_WaitsForEveryOneAndRejectsOnTheFirstRejection()
	{
		// All of no promises is settled at once.
		Assert.IsFalse(Promise.All().keepWaiting, "none: at once");
		var a = new Promise();
		var b = new Promise();
		bool done = false;
		Exception error = null;
		Promise.All(a, b).Then(() => done = true, e => error = e);
		a.Fulfill();
		Assert.IsFalse(done);
		var boom = new Exception("b");
		b.Reject(boom);
		Assert.IsFalse(done);
		Assert.AreSame(boom, error);
	}
}
