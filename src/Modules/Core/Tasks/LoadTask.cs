/*
 * Restores the user from JSON stored in PlayerPrefs under SaveTask's key. If the string is empty
 * or fails to parse, the current user is kept. Begin returns a promise that is already fulfilled.
 */
using UnityEngine;

namespace Modules.Core.Tasks {
	public class LoadTask : ITask {
		public LoadTask() { }

		public Promise Begin()
		{
			AppUser user = null;

			string localString = PlayerPrefs.GetString( SaveTask.LOCAL_SAVE_KEY );
			if ( !string.IsNullOrEmpty( localString ) ) {
				try {
					user = JsonUtility.FromJson<AppUser>( localString );
				} catch ( System.Exception e ) {
					App.LogException( this, e );
				}
			}

			if ( user != null )
				App.Instance.user = user;

			// Validate runs on whichever user ended up current, whether it was loaded or kept.
			App.User.Validate();

			var p = new Promise();
			p.Fulfill();

			return p;
		}
	}
}
