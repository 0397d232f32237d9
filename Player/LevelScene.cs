// What scene "Main" holds for a level beyond blank references: the level panels' named parts,
// the components the code fetches from them, and animators with the states the code plays.
using System;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.StandIn;

public static class LevelScene
{
	/// <summary>
	/// Animators: path under the UI root → its states, the first the entry state, each
	/// `Name[:seconds][&gt;Next][@time=Method][|Trigger&gt;State…]`: its length, the state it moves on
	/// to when it ends, its clip's event (a method of the object's behaviours called at that
	/// normalized time), and the triggers it takes, in order (where no state lists any, a trigger
	/// leads to the state named like it: `CoinState&gt;…`). Triggers wait for a transition that takes
	/// them: the booster's Fill, set again at each count change, waits for Idle.
	/// </summary>
	static readonly string[][] Animators =
	{
		new[] { "LevelPanel", "Idle", "Show:0.3", "Hide:0.3", "CoinState:0.02>LevelPanelToCoinState", "LevelPanelToCoinState" },
		new[] { "LevelPanel/LevelPanelBooster", "Idle|TakeOff>Takeoff|Fill>Fill", "Fill:0.3>Idle",
			"Takeoff:0.4>TakeoffIdle|Fly>Fly|Idle>Idle|TakeOff>Takeoff", "TakeoffIdle|Fly>Fly|Idle>Idle", "Fly:0.5>Idle@0.2=RunRocket" },
		new[] { "StripPanel", "Idle", "Show:0.5", "Hide:0.3" },
		new[] { "LifePanel", "Idle" },
		new[] { "ShufflePanel", "Idle", "Play:1.2" },
	};

	/// <summary>Named parts: path under the UI root → the components it carries.</summary>
	static readonly (string path, Type[] components)[] Parts =
	{
		("LevelPanel/BoosterDoubleRocketImage/VFXShine", new Type[0]),
		("LevelPanel/BoardTargetPrefab/Body", new[] { typeof(UnityEngine.UI.Image) }),
		("LevelPanel/BoardTargetPrefab/Shadow", new[] { typeof(UnityEngine.UI.Image) }),
		("LevelPanel/VFXTrail/Particles", new[] { typeof(ParticleSystem) }),
		("LevelPanel/VFXShine", new[] { typeof(ParticleSystem) }),
		("LevelPanel/VFXCoin", new[] { typeof(UnityEngine.UI.Image) }),
		("LevelPanel/VFXCoin/Particles", new[] { typeof(ParticleSystem) }),
		("WinPopup", new[] { typeof(TogglebleController) }),
		("WinPopup/Standart", new[] { typeof(Toggleble) }),
		("WinPopup/Caterpiller", new[] { typeof(Toggleble) }),
		("WinPopup/m_StarImage/Shine", new Type[0]),
		("StartPopup", new[] { typeof(TogglebleController) }),
		("StartPopup/Ad", new[] { typeof(StartPopupSection) }),
		("StartPopup/NoAd", new[] { typeof(StartPopupSection) }),
		("StartPopup/Booster_1/Round/RoundCounterText", new[] { typeof(TMPro.TextMeshProUGUI) }),
		("StartPopup/Booster_2/Round/RoundCounterText", new[] { typeof(TMPro.TextMeshProUGUI) }),
		("StartPopup/Booster_3/Round/RoundCounterText", new[] { typeof(TMPro.TextMeshProUGUI) }),
		("StartPopup/Target1", new[] { typeof(BoardTargetView) }),
		("StartPopup/Target2", new[] { typeof(BoardTargetView) }),
		("LifePanel", new[] { typeof(TogglebleController) }),
		("LifePanel/UnlimLifes", new[] { typeof(Toggleble) }),
		("LifePanel/ShowMailIcon", new[] { typeof(Toggleble) }),
		("LifePanel/FullLifes", new[] { typeof(Toggleble) }),
		("LifePanel/ShowPlusIcon", new[] { typeof(Toggleble) }),
		("LifePanel/Icon", new[] { typeof(RectTransform) }),
	};

	/// <summary>Fills the level's panels under the UI root.</summary>
	public static void Build(GameObject ui)
	{
		// The boards' container measures from the viewport's bottom left, as GetBoardPosition does.
		var container = (RectTransform)UnityEngine.Object.FindObjectOfType<LevelManager>().Container.transform;
		container.anchorMin = container.anchorMax = container.pivot = Vector2.zero;
		var prefabs = new GameObject("LevelPrefabs");
		prefabs.SetActive(false);
		var panel = ui.transform.Find("LevelPanel").GetComponent<LevelPanel>();
		panel.LevelPanelBooster = At(ui.transform, "LevelPanel/LevelPanelBooster").gameObject.AddComponent<LevelPanelBooster>();
		Scenes.SetField(panel.LevelPanelBooster, "m_RocketBoosterPrefab", Scenes.Prefab(prefabs, "BoosterRocket", typeof(RectTransform), typeof(Animator), typeof(LevelPaneBoosterRocket)));
		Engine.FillPlaceholders(ui);
		// The coin counter holds its starting number, which a pot's coin adds to.
		panel.CoinText.text = "0";
		foreach (var (path, components) in Parts)
		{
			var go = At(ui.transform, path).gameObject;
			foreach (var type in components)
				if (go.GetComponent(type) == null)
					go.AddComponent(type);
			foreach (var toggle in go.GetComponents<Toggleble>())
				toggle.TogglebleName = go.name;
		}
		// The start popup's three boosters (each its own button) and its two targets.
		var start = ui.transform.Find("StartPopup");
		var boosters = new StartPopupBooster[3];
		for (int i = 0; i < 3; i++)
		{
			var slot = start.Find("Booster_" + (i + 1));
			var b = boosters[i] = slot.gameObject.AddComponent<StartPopupBooster>();
			b.BoosterType = (OpenLevelOptions.Booster)(1 << i);
			b.ItemID = b.ProductID = slot.name;
			b.RoundCounterText = slot.GetComponentInChildren<TMPro.TextMeshProUGUI>(true);
			slot.gameObject.AddComponent<UnityEngine.UI.Button>().onClick.AddListener(b.OnClick);
		}
		Set(start.GetComponent<StartPopup>(), "m_Boosters", boosters);
		Set(start.GetComponent<StartPopup>(), "m_Targets", start.GetComponentsInChildren<BoardTargetView>(true));
		foreach (var entry in Animators)
		{
			var go = At(ui.transform, entry[0]).gameObject;
			var animator = go.GetComponent<Animator>() ?? go.AddComponent<Animator>();
			animator.runtimeAnimatorController = new RuntimeAnimatorController
			{
				animationClips = entry.Skip(1).Select(Clip).ToArray(),
			};
			if (entry.Any(x => x.Contains('|')))
				animator.transitions = state => entry.Skip(1).FirstOrDefault(x => x.Split('|', ':', '>', '@')[0] == state)?.Split('|').Skip(1).ToArray();
			if (entry.Any(x => x.Contains('>') || x.Contains('@')))
				go.AddComponent<AnimatorGraph>().States = entry.Skip(1).ToArray();
		}
		Engine.FillPlaceholders(ui);
	}

	static void Set(object target, string name, object value)
	{
		target.GetType().GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(target, value);
	}

	static AnimationClip Clip(string state)
	{
		var parts = state.Split('>', '@', '|')[0].Split(':');
		var clip = new AnimationClip { name = parts[0] };
		if (parts.Length > 1)
			clip.length = float.Parse(parts[1], CultureInfo.InvariantCulture);
		return clip;
	}

	/// <summary>
	/// The animator controller's transitions on a state's end and its clips' events, which the
	/// Animator stand-in leaves out (States as in LevelScene.Animators; the Animator takes triggers).
	/// </summary>
	public class AnimatorGraph : MonoBehaviour
	{
		public string[] States;
		string m_State;
		float m_Time;

		void Update()
		{
			var animator = GetComponent<Animator>();
			string state = animator.GetCurrentAnimatorClipInfo(0)[0].clip.name;
			float time = animator.GetCurrentAnimatorStateInfo(0).normalizedTime;
			float last = state == m_State && time >= m_Time ? m_Time : -1f;
			m_State = state;
			m_Time = time;
			string spec = States.Select(x => x.Split('|')[0]).FirstOrDefault(x => x.Split('>', '@', ':')[0] == state);
			if (spec == null)
				return;
			int at = spec.IndexOf('@');
			if (at >= 0)
			{
				var ev = spec.Substring(at + 1).Split('=');
				float t = float.Parse(ev[0], CultureInfo.InvariantCulture);
				if (last < t && time >= t)
					SendMessage(ev[1]);
			}
			int next = spec.IndexOf('>');
			if (next >= 0 && time >= 1f)
				animator.Play(spec.Substring(next + 1).Split('@')[0], 0, 0f);
		}
	}

	/// <summary>The object at path under root, made (with a RectTransform) where missing.</summary>
	static Transform At(Transform root, string path)
	{
		foreach (var name in path.Split('/'))
		{
			var child = root.Find(name);
			if (child == null)
			{
				child = new GameObject(name, typeof(RectTransform)).transform;
				child.SetParent(root, false);
			}
			root = child;
		}
		return root;
	}
}
