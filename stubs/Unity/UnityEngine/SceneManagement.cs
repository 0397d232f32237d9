// Stand-in for UnityEngine.SceneManagement: scenes are built by code registered under their name (SceneManager.Register).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.StandIn;

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode { Single, Additive }

	internal class SceneData
	{
		public string name; public int buildIndex; public bool loaded;
	}

	public struct Scene
	{
		readonly SceneData m_Data;
		internal Scene(SceneData d) { m_Data = d; }
		public string name => m_Data?.name;
		public int buildIndex => m_Data?.buildIndex ?? -1;
		public bool isLoaded => m_Data != null && m_Data.loaded;
		public bool IsValid() => m_Data != null;
		/// <summary>
		/// The path is built from the scene name alone under Assets/Scenes, not from where a scene
		/// asset would actually sit.
		/// </summary>
		public string path => m_Data == null ? "" : "Assets/Scenes/" + m_Data.name + ".unity";
		public GameObject[] GetRootGameObjects() { var d = m_Data; return Engine.Roots().Where(g => g.m_Scene == d).ToArray(); }
		public static bool operator ==(Scene a, Scene b) => a.m_Data == b.m_Data;
		public static bool operator !=(Scene a, Scene b) => a.m_Data != b.m_Data;
		public override bool Equals(object o) => o is Scene s && s == this;
		public override int GetHashCode() => m_Data?.GetHashCode() ?? 0;
	}

	public static class SceneManager
	{
		static readonly List<(string name, Action builder)> s_Builders = new List<(string, Action)>();
		static readonly List<SceneData> s_Loaded = new List<SceneData>();
		static readonly List<(string, LoadSceneMode)> s_Pending = new List<(string, LoadSceneMode)>();
		/// <summary>
		/// Play starts in a nameless scene with build index -1 rather than in the first registered
		/// scene, as Unity would.
		/// </summary>
		internal static SceneData Active = NewInitial();
		internal static SceneData DontDestroyScene = new SceneData { name = "DontDestroyOnLoad", buildIndex = -1, loaded = true };
		static SceneData NewInitial() => new SceneData { name = "", buildIndex = -1, loaded = true };

		public static event Action<Scene, LoadSceneMode> sceneLoaded;

		internal static void Register(string name, Action builder)
		{
			s_Builders.RemoveAll(b => b.name == name);
			s_Builders.Add((name, builder));
		}

		public static int sceneCountInBuildSettings => s_Builders.Count;
		public static Scene GetActiveScene() => new Scene(Active);
		public static Scene GetSceneByName(string name) => new Scene(s_Loaded.FirstOrDefault(s => s.name == name));

		static int Index(string name) => s_Builders.FindIndex(b => b.name == name);
		static bool Check(string name)
		{
			if (Index(name) >= 0) return true;
			Debug.LogError($"Scene '{name}' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
			return false;
		}
		internal static string PathOf(int index) => "Assets/Scenes/" + NameOf(index) + ".unity";
		static string NameOf(int index) => index >= 0 && index < s_Builders.Count ? s_Builders[index].name : "#" + index;

		/// <summary>Loads at the start of the next frame, as in Unity.</summary>
		public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single) { if (Check(sceneName)) s_Pending.Add((sceneName, mode)); }
		public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single) => LoadScene(NameOf(sceneBuildIndex), mode);
		public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single) =>
			Check(sceneName) ? new AsyncOperation(() => Load(sceneName, mode)) : null;
		public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single) => LoadSceneAsync(NameOf(sceneBuildIndex), mode);

		public static AsyncOperation UnloadSceneAsync(string sceneName)
		{
			var d = s_Loaded.FirstOrDefault(s => s.name == sceneName);
			if (d == null) throw new ArgumentException("Scene to unload is invalid");
			return new AsyncOperation(() => Unload(d));
		}
		public static AsyncOperation UnloadSceneAsync(Scene scene) => UnloadSceneAsync(scene.name);

		internal static void ProcessPending()
		{
			var p = s_Pending.ToArray(); s_Pending.Clear();
			foreach (var (n, m) in p) Load(n, m);
		}

		static void Unload(SceneData d)
		{
			foreach (var g in Engine.Roots().Where(g => g.m_Scene == d).ToArray()) g.DestroyNow();
			d.loaded = false;
			s_Loaded.Remove(d);
			// Unity refuses to unload the last loaded scene, but here it is allowed, and a new
			// nameless scene then becomes active.
			if (Active == d) Active = s_Loaded.FirstOrDefault() ?? NewInitial();
		}

		static void Load(string name, LoadSceneMode mode)
		{
			var d = new SceneData { name = name, buildIndex = Index(name) };
			if (mode == LoadSceneMode.Single)
			{
				foreach (var s in s_Loaded.ToArray()) Unload(s);
				foreach (var g in Engine.Roots().Where(g => g.m_Scene != DontDestroyScene).ToArray()) g.DestroyNow();
				Active = d;
				Time.LevelLoaded();
			}
			s_Loaded.Add(d);
			d.loaded = true;
			Engine.Build(d, s_Builders[d.buildIndex].builder);
			sceneLoaded?.Invoke(new Scene(d), mode);
		}

		internal static void ResetState()
		{
			s_Loaded.Clear(); s_Pending.Clear();
			Active = NewInitial();
		}
	}

	public static class SceneUtility
	{
		public static string GetScenePathByBuildIndex(int buildIndex) => buildIndex < SceneManager.sceneCountInBuildSettings ? SceneManager.PathOf(buildIndex) : "";
	}
}
