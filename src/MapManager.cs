/*
 * Controls the map scene's lifecycle and the map camera. OpenMap marks the map active, requires
 * the map's UI panels with this object as owner, and loads the "Map" scene additively. When
 * loading finishes, the MapController is found and kept hidden. Update then reveals it on the next
 * frame, resets the camera and raises OnMapOpened. CloseMap undoes this: it releases the panels,
 * unloads the scene and clears the cached state. With Config.NoMap, no scene is loaded and
 * OnMapOpened fires as soon as the load panel closes.
 */
using UnityEngine;

public class MapManager : MonoBehaviour {
	public	bool			IsActive { get; private set; }

	QuestsHelper		m_QuestsHelper;
	public QuestsHelper	QuestsHelper { get {
		// The lookup is cached. Unity's null check also treats a destroyed object as null, so the
		// object is searched for again after a reload.
		return (m_QuestsHelper != null) ? m_QuestsHelper
			: m_QuestsHelper = FindObjectOfType<QuestsHelper>();
	}}

	CameraTouchControl		m_CameraTouchControl;
	public CameraTouchControl	CameraTouchControl { get {
		return (m_CameraTouchControl != null) ? m_CameraTouchControl
			: m_CameraTouchControl = FindObjectOfType<CameraTouchControl>();
	}}

	AsyncOperation		m_MapAsync;
	MapController		m_MapController;

	void Awake () {
		App.OnCutsceneComplete	+= FocusZoomToDefault;
		// The map opens once the app has started; a level opened later closes it again.
		App.OnStart	+= () => App.OpenMap();
	}

	void Update () {
		UpdateUserInteraction();
		// The controller is deactivated when its scene finishes loading, so this block runs once
		// per load, on the first frame after loading while the map is active.
		if (IsActive && m_MapController != null && !m_MapController.gameObject.activeSelf) {
			App.Log(this, "update check enabling");
			m_MapController.gameObject.SetActive(true);
			m_MapController.Progress.RestoreMap();
			// The camera starts at 80% of the default zoom and eases back to it over 0.45 seconds;
			// a default of 10 starts at 8. The camera then snaps straight to the player.
			CameraTouchControl.Camera.orthographicSize = CameraTouchControl.ZoomDefaultScale * 0.8f;
			CameraTouchControl.FocusZoomToDefault(0.45f);
			FocusTo(FindObjectOfType<PlayerController>().transform.position, 0f);
			App.UI.Get<LoadPanel>().Close(0f).Then(() => {
				App.OnMapOpened.Invoke();
			})
			.Catch(_ => {
				App.LogWarning(this, "couldn't open map");
			});
		}
	}

	public YieldInstruction OpenMap (OpenMapOptions? options) {
		App.Log(this, "OpenMap");
		IsActive	= true;
		App.Audio.PlayMusic(Music.music_menu);
		App.UI.Get<SettingsPanel>().MaximizeOnClick = false;
		// Panels are required with this object as owner so that CloseMap's ResetAll(this) releases
		// them together.
		App.UI.Get<SettingsPanel>().Require(this, 1, false);
		App.UI.Get<StartPanel>().Require(this, 1, false);
		App.UI.Get<ScorePanel>().Require(this, 1, false);
		App.UI.Get<LifePanel>().Require(this, 1, false);
		App.UI.Get<CoinPanel>().Require(this, 1, false);
		App.UI.Get<QuestsPanel>().Require(this, 1, false);

		App.OnMapOpening.Invoke();

		if (!App.Config.NoMap) {
			return LoadScene();
		}

		App.UI.Get<LoadPanel>().Close(0f).Then(() => {
			App.OnMapOpened.Invoke();
		}).Catch(_ => {
			App.LogWarning(this, "couldn't open map");
		});

		return null;
	}

	public YieldInstruction LoadScene (bool allowSceneActivation = true) {
		// Once the controller is known, the scene is loaded and there is nothing to wait for.
		if (m_MapController != null)
			return null;

		// A load already in progress is reused. Only its activation flag changes, so a preload
		// started with false can later be allowed to finish.
		if (m_MapAsync != null) {
			m_MapAsync.allowSceneActivation = allowSceneActivation;
			return m_MapAsync;
		}

		System.Action<AsyncOperation> onLoadComplete = _ => {
			m_MapController	= FindObjectOfType<MapController>();
			m_MapController.gameObject.SetActive(false);
		};

		// If the scene is already loaded, there is no async operation; the controller is taken and
		// hidden at once.
		if (UnityEngine.SceneManagement.SceneManager.GetSceneByName("Map").isLoaded) {
			onLoadComplete(null);
			return null;
		}

		m_MapAsync	= UnityEngine.SceneManagement.SceneManager.LoadSceneAsync(
			"Map",
			UnityEngine.SceneManagement.LoadSceneMode.Additive
		);
		m_MapAsync.allowSceneActivation	= allowSceneActivation;
		m_MapAsync.completed		+= onLoadComplete;
		return m_MapAsync;
	}

	/// <summary>
	/// Completes a preload started with LoadScene(false). It returns null when the map is already
	/// loaded, when no load was started, or when the load has already finished.
	/// </summary>
	public YieldInstruction LoadSceneActivation () {
		if (m_MapController != null)
			return null;

		if (m_MapAsync == null)
			return null;

		if (m_MapAsync.isDone)
			return null;

		m_MapAsync.allowSceneActivation	= true;
		return m_MapAsync;
	}

	public void CloseMap () {
		App.UI.ResetAll(this);
		// A failed unload is only logged. The fields below are reset anyway, so the next OpenMap
		// starts a fresh load.
		try {
			UnityEngine.SceneManagement.SceneManager.UnloadSceneAsync("Map");
		} catch (System.Exception e) {
			App.LogWarning(this, e.Message);
		}
		m_MapController	= null;
		m_MapAsync	= null;
		IsActive	= false;
	}

	void UpdateUserInteraction () {
		if (m_MapController == null)
			return;

		// Map input is enabled only when no popup, tutorial panel, load panel or timeline is
		// active. Before the map has loaded, the check is skipped.
		bool isInteraction;
		isInteraction	 = true;
		isInteraction	&= App.UI.GetTopmostPopup() == null;
		isInteraction	&= !App.UI.Get<TutorPanel>().IsShow;
		isInteraction	&= !App.UI.Get<LoadPanel>().IsShow;
		isInteraction	&= !App.CutsceneManager.IsTimelinePlaying;
		m_MapController.SetActiveUserInteraction(isInteraction);
	}

	public GameObject GetObject (string name) {
		// In play mode this returns null until the map has loaded. Outside play mode, the scene is
		// searched directly.
		if (Application.isPlaying) {
			return m_MapController != null? m_MapController.GetObject(name) : null;
		} else {
			return FindObjectOfType<MapController>().GetObject(name);
		}
	}

	public void FocusTo (Vector3 point, float time = -1f) {
		// Camera calls do nothing until the map controller exists.
		if (m_MapController != null) {
			CameraTouchControl.FocusTo(point, time);
		}
	}

	public void FocusZoomToDefault () {
		if (m_MapController != null) {
			CameraTouchControl.FocusZoomToDefault();
		}
	}
}
