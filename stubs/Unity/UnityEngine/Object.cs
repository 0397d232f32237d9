// Stand-in for UnityEngine.Object: Unity's fake null, Destroy at the end of the frame, Instantiate, FindObjectOfType(s).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.StandIn;

namespace UnityEngine
{

	public class Object
	{
		static int s_NextId;
		internal bool m_Destroyed;
		internal int m_Id = ++s_NextId;
		string m_Name = "";

		public string name { get => GetName(); set => SetName(value); }
		internal virtual string GetName() => m_Name;
		internal virtual void SetName(string v) => m_Name = v ?? "";
		public int GetInstanceID() => m_Id;
		public override string ToString() => IsNull(this) ? "null" : $"{name} ({GetType().FullName})";

		static bool IsNull(Object o) => ReferenceEquals(o, null) || o.m_Destroyed;
		public static bool operator ==(Object a, Object b) { bool an = IsNull(a), bn = IsNull(b); return an || bn ? an && bn : ReferenceEquals(a, b); }
		public static bool operator !=(Object a, Object b) => !(a == b);
		public static implicit operator bool(Object o) => !IsNull(o);
		public override bool Equals(object o) => o is Object u ? this == u : o == null && IsNull(this);
		public override int GetHashCode() => m_Id;

		public static void Destroy(Object obj) => Destroy(obj, 0);
		public static void Destroy(Object obj, float t)
		{
			if (IsNull(obj)) return;
			Engine.QueueDestroy(obj, t);
		}
		public static void DestroyImmediate(Object obj) => DestroyImmediate(obj, false);
		public static void DestroyImmediate(Object obj, bool allowDestroyingAssets) { if (!IsNull(obj)) obj.DestroyNow(); }
		internal virtual void DestroyNow() => m_Destroyed = true;

		public static void DontDestroyOnLoad(Object target)
		{
			var go = target as GameObject ?? (target as Component)?.gameObject;
			if (go == null) return;
			// A child object has its whole root moved to the persistent scene here, while Unity
			// only accepts root objects and otherwise logs a warning and keeps nothing.
			go = go.transform.root.gameObject;
			go.SetScene(SceneManagement.SceneManager.DontDestroyScene);
		}

		public static T Instantiate<T>(T original) where T : Object => (T)Instantiate((Object)original);
		public static T Instantiate<T>(T original, Transform parent) where T : Object => Instantiate(original, parent, false);
		public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => (T)Instantiate((Object)original, parent, worldPositionStays);
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Instantiate((Object)original, position, rotation);
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => (T)Instantiate((Object)original, position, rotation, parent);
		public static Object Instantiate(Object original) => Clone(original, null, false, null, Quaternion.identity);
		public static Object Instantiate(Object original, Transform parent) => Instantiate(original, parent, false);
		public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace) => Clone(original, parent, instantiateInWorldSpace, null, Quaternion.identity);
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => Clone(original, null, true, position, rotation);
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent) => Clone(original, parent, true, position, rotation);

		static Object Clone(Object original, Transform parent, bool worldStays, Vector3? pos, Quaternion rot)
		{
			if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
			var srcGo = original as GameObject ?? (original as Component)?.gameObject;
			if (srcGo == null)
			{
				var copy = (Object)original.MemberwiseClone();
				copy.m_Destroyed = false;
				copy.m_Id = ++s_NextId;
				if (original is ScriptableObject) Serial.CopyFields(original, copy, null);
				copy.name = original.name + "(Clone)";
				return copy;
			}
			var map = new Dictionary<Object, Object>();
			var pairs = new List<(Component, Component)>();
			var go = CloneTree(srcGo, map, pairs);
			go.name = srcGo.name + "(Clone)";
			foreach (var (a, b) in pairs) Serial.CopyFields(a, b, map);
			var t = go.transform;
			if (pos.HasValue) { t.SetParent(parent, false); t.position = pos.Value; t.rotation = rot; }
			else if (parent == null || worldStays)
			{
				var st = srcGo.transform;
				if (st.m_Parent != null || parent != null) { t.SetParent(parent, false); t.position = st.position; t.rotation = st.rotation; }
			}
			else t.SetParent(parent, false);
			go.Materialize();
			return original is GameObject ? go : map[original];
		}

		static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map, List<(Component, Component)> pairs)
		{
			var go = new GameObject(src.name, src.transform is RectTransform, src.activeSelf);
			go.layer = src.layer; go.tag = src.tag;
			src.transform.CopyTo(go.transform);
			map[src] = go; map[src.transform] = go.transform;
			foreach (var c in src.m_Components)
				if (!(c is Transform))
				{
					var n = go.CreateComponent(c.GetType());
					if (c is Behaviour b) ((Behaviour)n).m_Enabled = b.m_Enabled;
					map[c] = n; pairs.Add((c, n));
				}
			foreach (var ch in src.transform.m_Children.ToArray())
				CloneTree(ch.gameObject, map, pairs).transform.SetParentRaw(go.transform);
			return go;
		}

		public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));
		public static T FindObjectOfType<T>(bool includeInactive) where T : Object => (T)FindObjectOfType(typeof(T), includeInactive);
		public static Object FindObjectOfType(Type type) => FindObjectOfType(type, false);
		public static Object FindObjectOfType(Type type, bool includeInactive) => Engine.Find(type, includeInactive).FirstOrDefault();
		public static T[] FindObjectsOfType<T>() where T : Object => Engine.Find(typeof(T), false).Cast<T>().ToArray();
		public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object => Engine.Find(typeof(T), includeInactive).Cast<T>().ToArray();
		public static Object[] FindObjectsOfType(Type type) => Engine.Find(type, false).ToArray();
		public static Object[] FindObjectsOfType(Type type, bool includeInactive) => Engine.Find(type, includeInactive).ToArray();
	}
}
