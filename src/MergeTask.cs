/*
 * Decides whether the server copy of the user replaces the local one. Run compares coins and
 * progress between the two copies. It keeps the local user, takes the remote one, or asks the
 * player through UserMergePopup, then saves. By default the comparison runs only when the device
 * IDs differ or either one is empty.
 */
using System;
using System.Collections;

/// <summary>
/// Check local user with server user
/// Показывает попап выбора, если для разных устройств прогрессы различаются
/// </summary>
public class MergeTask : AppTask {
	private AppUser local;
	private AppUser remote;
	private bool onlyForDifferentDevices = true;

	public MergeTask( AppUser local, AppUser remote, bool onlyForDifferentDevices = true ) {
		if ( local == null )
			throw new ArgumentNullException( "local" );
		if ( remote == null )
			throw new ArgumentNullException( "remote" );

		this.onlyForDifferentDevices = onlyForDifferentDevices;
		this.local = local;
		this.remote = remote;
	}

	public override IEnumerator Run() {
		// An empty device on either side counts as different, so a fresh or unstamped record is
		// always compared.
		bool hasDifferentDevices = string.IsNullOrEmpty( this.local.Device ) ||
		                           string.IsNullOrEmpty( this.remote.Device ) ||
		                           ( this.remote.Device != this.local.Device );

		App.Log( this, "hasDifferentDevices = {0}, onlyForDifferentDevices = {1}", hasDifferentDevices, this.onlyForDifferentDevices );

		// Passing onlyForDifferentDevices false forces the comparison even when both records come
		// from the same device.
		if ( hasDifferentDevices || !this.onlyForDifferentDevices ) {
			bool hasPros = false;

			// server pros
			hasPros |= this.remote.NumCoins > this.local.NumCoins;
			hasPros |= this.remote.Progress > this.local.Progress;

			bool hasCons = false;

			// server cons
			hasCons |= this.remote.NumCoins < this.local.NumCoins;
			hasCons |= this.remote.Progress < this.local.Progress;

			App.Log( this, "hasPros = {0}, hasCons = {1}", hasPros, hasCons );

			// Each copy being ahead in some field means there is a real conflict. For example,
			// remote has 500 coins and level 10 while local has 300 coins and level 12, so the
			// player chooses.
			if ( hasPros && hasCons ) {
				UserMergePopup popup = App.UI.Get<UserMergePopup>();
				yield return popup.Open( this.remote, this.local );

				// The popup's Result becomes the active user once the popup's coroutine finishes.
				App.Instance.user = popup.Result;
			} else if ( hasPros && !hasCons ) {
				App.Instance.user = this.remote;
			}

			App.Do( new SaveTask() );
		}
	}
}
