/*
 * Shows a lock panel over a shade while a given promise is pending, and returns a second promise
 * that settles with the source's outcome. A lock that appears stays up for at least one second.
 */
using UnityEngine;
using System.Collections;
using System;

public class LockPanel : BasePanel
{
	protected override IEnumerator Show()
	{
		yield return PlayAndWaitForComplete("Show"); 
	}

	protected override IEnumerator Hide()
	{
		yield return PlayAndWaitForComplete("Hide"); 
	}
	
	public Promise Open(Promise promise)
	{
		var thirdParty = new Promise();
		
		App.UI.StartCoroutine(OpenFor_Coroutine(promise, thirdParty));
		
		return thirdParty;
	}
	
	private IEnumerator OpenFor_Coroutine(Promise source, Promise target)
	{
		// Waiting one frame means a source that settles immediately never shows the lock.
		yield return null;

		if (source.keepWaiting)
		{
			App.UI.Get<ShadePanel>().Require(this, -2);
			this.Open();
			var current = Time.time;

			yield return source;

			var delta = Mathf.Abs(Time.time - current);

			if (delta < 1.0f)
			{
				yield return new WaitForSeconds(1.0f - delta);
			}

			this.Close();

			// The shade is released only after the close transition has ended.
			while (IsTransit)
			{
				yield return null;	
			}

			App.UI.Get<ShadePanel>().Require(this, 0);
		}

		Action<object> completion = target.Fulfill;
		source.Then(completion, target.Reject);
	}
}
