/*
 * Shows an ad for a placement. It raises OnAdStart, waits for the ad manager's promise, and
 * fulfills the task promise only with a reward result, optionally showing the reward through
 * GiftItemsTask. Any other outcome opens an error popup and rejects the task promise.
 */
using System.Collections;
using System.Collections.Generic;

public class ShowAdTask : AppTask {
	public readonly AdPlacement Placement;
	public bool UseGiftPopup;

	public ShowAdTask( AdPlacement placement, bool useGiftPopup = true ) {
		this.Placement = placement;
		this.UseGiftPopup = useGiftPopup;
	}

	public override IEnumerator Run() {
		Promise<AdResult> promise = App.AdManager.ShowAd( this.Placement );
		App.OnAdStart.Invoke( this.Placement );
		// OnAdResult fires when this task's promise is fulfilled, which happens only for reward
		// results.
		this.Promise.Then<AdResult>( App.OnAdResult.Invoke, null );

		AdResult result = null;
		System.Exception error = null;

		// The result or the error is captured into locals, so the code after the yield can inspect
		// the outcome.
		promise.Then<AdResult>( r => result = r, null );
		promise.Catch( e => error = e );

		yield return promise;

		{
			var reward = result as RewardAdResult;
			if ( reward != null ) {
				// The promise is fulfilled before the gift is shown, so OnAdResult listeners run
				// before GiftItemsTask.
				this.Promise.Fulfill( result );

				if ( this.UseGiftPopup ) {
					var items = new List<Quantity> { reward.Item };
					yield return App.Do( new GiftItemsTask( items ) );
				}
			} else {
				App.UI.Get<ErrorPopup>().Open( ErrorPopupType.Unknown, ErrorPopupButton.Cancel );

				// If a non-reward result arrives with no error, for example a null result, a new
				// exception naming the result is used.
				var e = error == null ? new System.Exception( "Ad result: " + result ) : error;

				App.LogException( this, e );
				this.Promise.Reject( e );
			}
		}
	}
}
