/*
 * Keeps Crashlytics custom keys that describe the current app state (user ID, cutscene phase, open
 * level, tutorial step, top popup and locale), so crash reports carry this context. Initialize
 * sets starting values, then subscribes to App events that overwrite the keys.
 */
using Fabric.Crashlytics;
using System.Collections;

public class CrashlyticsTrackerAdapter : ITrackerAdapter {
	public CrashlyticsTrackerAdapter() {
	}

	public IEnumerator Initialize() {
		Crashlytics.SetUserIdentifier( App.ServerManager.Session.StatID.ToString() );
		Crashlytics.SetKeyValue( "cut_scene", "not_started" );

		App.OnCutsceneBegin += () => Crashlytics.SetKeyValue( "cut_scene", "started" );
		App.OnCutsceneComplete += () => Crashlytics.SetKeyValue( "cut_scene", "complete" );

		App.OnLevelOpened += () => Crashlytics.SetKeyValue( "level_id", App.LevelManager.Info.name );
		App.OnLevelClose += () => Crashlytics.SetKeyValue( "level_id", "none" );

		// Records the popup on top at initialization: "none" when there is no popup, otherwise its
		// type name.
		this.UpdateTopPopup();

		App.OnTutorStepBegin += tutor_id => Crashlytics.SetKeyValue( "tutor_step", tutor_id );
		App.OnTutorStepEnd += _ => Crashlytics.SetKeyValue( "tutor_step", "none" );

		// Subscribes first, then calls once, so the key holds the current locale right away.
		App.OnLocaleChanged += this.UpdateLocale;
		this.UpdateLocale();
		yield break;
	}

	private void UpdateLocale() {
		Crashlytics.SetKeyValue( "locale", App.Config.Locale );
	}

	private void UpdateTopPopup() {
		var popup = App.UI.GetTopmostPopup();
		Crashlytics.SetKeyValue( "top_popup", popup == null ? "none" : "" + popup.GetType() );
	}
}
