/*
 * Buys a product. For a real-money product it goes through PurchaseManager behind a LockPanel,
 * marks a matching user offer as purchased and raises OnPurchaseReal. Failures show an error popup
 * unless the player cancelled. For a coin product it checks the balance, offers the bank, then
 * deducts coins, grants items, saves and raises OnPurchase.
 */
using System.Collections;
using System.Linq;
using UnityEngine.Purchasing;

public class PurchaseTask : AppTask {
	public AppProduct Product;

	public PurchaseTask()
	{
	}

	public override IEnumerator Run()
	{
		if ( this.Product == null ) {
			this.Promise.Reject();
		} else if ( this.Product.IsRealPurchase ) {
			App.OnPurchaseBegin.Invoke( this.Product );
			// The failure handler rethrows after raising OnPurchaseFailed, so the rejection
			// reaches the LockPanel chain below.
			var purchase = App.PurchaseManager.Purchase( this.Product )
					.Then<Product>( p => {
						// Takes the first catalog offer for this product that the user has an
						// entry for; null when none exists.
						UserOffer userOffer = App.Data.Offers
								.Where( x => x.Product == this.Product )
								.Select( x => App.User.Offers.FirstOrDefault( y => y.ID == x.ID ) )
								.FirstOrDefault( x => x != null );

						if ( userOffer != null ) {
							userOffer.Purchased = true;
							userOffer.PurchasedTimestamp = App.ServerManager.Timestamp;
							App.OfferManager.Refresh();
						}

						App.OnPurchaseReal.Invoke( this.Product, p );
					}, e => {
						App.OnPurchaseFailed.Invoke( this.Product, e.Message );
						throw e;
					} );

			yield return App.UI.Get<LockPanel>().Open( purchase )
					.Then( Promise.Fulfill, e => {
						// A store cancellation by the player rejects quietly. An InternetException
						// shows the WiFi error, and anything else shows the unknown error.
						bool isCanceled = e != null && e is PurchaseException && ( (PurchaseException)e ).Reason == PurchaseFailureReason.UserCancelled;

						if ( !isCanceled ) {
							if ( e is InternetException )
								App.UI.Get<ErrorPopup>().Open( ErrorPopupType.WiFi, ErrorPopupButton.Cancel );
							else
								App.UI.Get<ErrorPopup>().Open( ErrorPopupType.Unknown, ErrorPopupButton.Cancel );
						}

						this.Promise.Reject( e );
					} );
		} else {
			if ( this.Product.Coins > App.User.NumCoins )
				yield return App.UI.Get<BankPopup>().Open( false );

			// Checked again after the bank popup, because the player may close it without buying.
			// For example, a price of 200 with 150 coins opens the bank, and still having 150
			// afterwards rejects.
			if ( this.Product.Coins > App.User.NumCoins ) {
				this.Promise.Reject();
				yield break;
			}

			App.User.NumCoins -= this.Product.Coins;

			foreach ( var item in this.Product.Items )
				App.User.GetItem( item.ID ).Amount += item.Amount;

			App.Do( new SaveTask() );
			App.OnPurchase.Invoke( this.Product );

			this.Promise.Fulfill();
		}
	}
}
