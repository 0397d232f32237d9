// Stand-in for UnityEngine.Resources: TextAsset from .json/.txt/.bytes files under Engine.ResourceRoots, ScriptableObjects from their JSON, blank art named after the path.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine.StandIn;

namespace UnityEngine
{
	public static class Resources
	{
		internal static readonly Dictionary<(string, Type), Object> s_Cache = new Dictionary<(string, Type), Object>();
		static readonly string[] TextExt = { ".json", ".txt", ".bytes", ".csv", ".xml" };

		static string FindFile(string path)
		{
			foreach (var root in Engine.ResourceRoots)
				foreach (var ext in TextExt)
				{
					var f = Path.Combine(root, path + ext);
					if (File.Exists(f)) return f;
				}
			return null;
		}

		public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;
		public static Object Load(string path) => Load(path, typeof(Object));
		public static Object Load(string path, Type type)
		{
			if (s_Cache.TryGetValue((path, type), out var o) && o) return o;
			o = Make(path, FindFile(path), type);
			if (o != null) s_Cache[(path, type)] = o;
			return o;
		}

		static Object Make(string path, string file, Type type)
		{
			var name = Path.GetFileName(path);
			if (type == typeof(TextAsset) || type == typeof(Object))
				return file == null ? null : new TextAsset(File.ReadAllBytes(file)) { name = name };
			if (typeof(ScriptableObject).IsAssignableFrom(type))
			{
				if (file == null || type.IsAbstract) return null;
				var so = ScriptableObject.CreateInstance(type);
				JsonUtility.FromJsonOverwrite(File.ReadAllText(file), so);
				Serial.Defaults(so, 0);
				so.name = name;
				return so;
			}
			// Unity returns null for a path with no asset, but here a GameObject, and below any
			// creatable non-component type, is made blank and named after the path whether or not
			// a file exists.
			if (type == typeof(GameObject))
			{
				var go = new GameObject(name);
				Engine.Unregister(go);
				return go;
			}
			if (typeof(Component).IsAssignableFrom(type) || type.IsAbstract || type.GetConstructor(Type.EmptyTypes) == null && type.GetConstructor(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null) return null;
			var art = (Object)Activator.CreateInstance(type, true);
			art.name = name;
			return art;
		}

		public static T[] LoadAll<T>(string path) where T : Object => LoadAll(path, typeof(T)).Cast<T>().ToArray();
		public static Object[] LoadAll(string path) => LoadAll(path, typeof(Object));
		public static Object[] LoadAll(string path, Type type)
		{
			var names = new SortedSet<string>(StringComparer.Ordinal);
			foreach (var root in Engine.ResourceRoots)
			{
				var dir = Path.Combine(root, path);
				if (!Directory.Exists(dir)) continue;
				foreach (var f in Directory.EnumerateFiles(dir, "*", SearchOption.AllDirectories))
					if (TextExt.Contains(Path.GetExtension(f).ToLowerInvariant()))
					{
						var rel = Path.GetRelativePath(root, f).Replace('\\', '/');
						names.Add(rel.Substring(0, rel.Length - Path.GetExtension(f).Length));
					}
			}
			return names.Select(n => Load(n, type)).Where(o => o != null).ToArray();
		}

		/// <summary>
		/// Nothing is unloaded, unlike Unity: the returned operation has no work, and loaded assets
		/// stay in s_Cache.
		/// </summary>
		public static AsyncOperation UnloadUnusedAssets() => new AsyncOperation(null);
		public static void UnloadAsset(Object assetToUnload) { }
	}
}
