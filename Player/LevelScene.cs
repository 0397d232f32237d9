// What scene "Main" holds for a level beyond blank references: the level panels' named parts,
// the components the code fetches from them, and animators with the states the code plays.
using System;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.StandIn;

public static class LevelScene
{
	/// <summary>Animators: path under the UI root → its states (name or name:seconds; the first is the entry state).</summary>
	static readonly string[][] Animators =
	{
		new[] { "LevelPanel", "Idle", "Show:0.3", "Hide:0.3", "LevelPanelToCoinState" },
		new[] { "LevelPanel/LevelPanelBooster", "Idle", "Fill:0.3", "Takeoff:0.4", "TakeoffIdle", "Fly:0.5" },
		new[] { "StripPanel", "Idle", "Show:0.5", "Hide:0.3" },
		new[] { "LifePanel", "Idle" },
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
		Engine.FillPlaceholders(ui);
		foreach (var (path, components) in Parts)
		{
			var go = At(ui.transform, path).gameObject;
			foreach (var type in components)
				if (go.GetComponent(type) == null)
					go.AddComponent(type);
			foreach (var toggle in go.GetComponents<Toggleble>())
				toggle.TogglebleName = go.name;
		}
		foreach (var entry in Animators)
		{
			var go = At(ui.transform, entry[0]).gameObject;
			var animator = go.GetComponent<Animator>() ?? go.AddComponent<Animator>();
			animator.runtimeAnimatorController = new RuntimeAnimatorController
			{
				animationClips = entry.Skip(1).Select(Clip).ToArray(),
			};
		}
		Engine.FillPlaceholders(ui);
	}

	static AnimationClip Clip(string state)
	{
		var parts = state.Split(':');
		var clip = new AnimationClip { name = parts[0] };
		if (parts.Length > 1)
			clip.length = float.Parse(parts[1], CultureInfo.InvariantCulture);
		return clip;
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
