using System;
using System.Collections;
using System.Linq;
using UnityEngine;

/// <summary>
/// Менеджер аналитики: creates the four tracker adapters and counts sessions.
/// </summary>
public class TrackManager : MonoBehaviour {
	private const string SESSION_NUMBER = "TrackSessionNumber";

	private float sessionStart;

	/// <summary>
	/// Each start of the game is a new session. Adapters are initialized one after another; one that
	/// fails is logged and the rest still start, so analytics never stop the game's start.
	/// </summary>
	public Promise Initialize() {
		PlayerPrefs.SetInt(SESSION_NUMBER, GetSessionNumber() + 1);
		sessionStart = Time.realtimeSinceStartup;

		var promise = new Promise();
		StartCoroutine(InitializeCoroutine(promise, new JalrinorTrackerAdapter(), new AppsFlyerTrackerAdapter(),
			new CrashlyticsTrackerAdapter(), new FacebookTrackerAdapter()));
		return promise;
	}

	private IEnumerator InitializeCoroutine(Promise promise, params ITrackerAdapter[] adapters) {
		foreach (var adapter in adapters) {
			IEnumerator routine = null;
			while (true) {
				try {
					routine = routine ?? adapter.Initialize();
					if (!routine.MoveNext()) {
						break;
					}
				} catch (Exception e) {
					App.LogException(this, e);
					break;
				}
				yield return routine.Current;
			}
		}
		promise.Fulfill();
	}

	public int GetSessionNumber() {
		return PlayerPrefs.GetInt(SESSION_NUMBER, 0);
	}

	/// <summary>
	/// Seconds since this session began.
	/// </summary>
	public float GetSessionLength() {
		return Time.realtimeSinceStartup - sessionStart;
	}

	/// <summary>
	/// A turn is a tutorial turn when a tutor trigger of the section "Tutor" waits for that turn of
	/// that level (both counted from one).
	/// </summary>
	public bool IsTutorial(int level, int turn) {
		return App.TriggerManager.GetTutorEvents().Any(e => e.Level == level && e.Turn == turn);
	}

	/// <summary>
	/// ID of the tutor step on the highest level, the step whose end completes the tutorial; empty
	/// when there is none.
	/// </summary>
	public string GetLastTutorialLevelNumber() {
		var last = App.TriggerManager.GetTutorEvents().OrderBy(e => e.Level).LastOrDefault();
		return last == null ? string.Empty : last.name;
	}
}
