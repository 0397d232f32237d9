using System.Collections;

/// <summary>
/// Адаптер аналитики: subscribes to the game's hooks in Initialize, run once by TrackManager.
/// </summary>
public interface ITrackerAdapter {
	IEnumerator Initialize();
}
