// Stand-in for UnityEngine.GameObject: components, active state, scene membership.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal readonly List<Component> m_Components = new List<Component>();
		internal bool m_ActiveSelf = true;
		internal SceneData m_Scene;
		/// <summary>
		/// Any int is accepted here. Unity only allows layers 0 to 31 and logs an error for other
		/// values.
		/// </summary>
		public int layer { get; set; }
		public string tag { get; set; } = "Untagged";

		public GameObject() : this("New Game Object") { }
		public GameObject(string name) : this(name, false, true) { }
		public GameObject(string name, params Type[] components) : this(name)
		{
			foreach (var t in components) AddComponent(t);
		}
		internal GameObject(string name, bool rect, bool active)
		{
			this.name = name;
			m_ActiveSelf = active;
			var t = rect ? new RectTransform() : new Transform();
			t.m_GameObject = this;
			m_Components.Add(t);
			Engine.Register(this);
		}

		public GameObject gameObject => this;
		public Transform transform => (Transform)m_Components[0];
		public Scene scene => new Scene(m_Scene);
		public bool activeSelf => m_ActiveSelf;
		public bool activeInHierarchy
		{
			get
			{
				for (var t = transform; t != null; t = t.m_Parent) if (!t.m_GameObject.m_ActiveSelf) return false;
				return !m_Destroyed;
			}
		}
		public bool CompareTag(string t) => tag == t;

		public void SetActive(bool value)
		{
			if (m_ActiveSelf == value) return;
			bool was = activeInHierarchy;
			m_ActiveSelf = value;
			if (was != activeInHierarchy) Propagate(value);
		}

		// Runs Awake/OnEnable (or OnDisable) down the active part of the hierarchy.
		internal void Propagate(bool active)
		{
			foreach (var c in m_Components.ToArray())
			{
				if (active && !activeInHierarchy) return;  // an Awake/OnEnable turned it off again
				if (c.gameObject == this && !c.m_Destroyed) { if (active) c.Activate(); else c.Deactivate(); }
			}
			foreach (var ch in transform.m_Children.ToArray()) if (ch.gameObject.m_ActiveSelf && ch.transform.m_Parent == transform) ch.gameObject.Propagate(active);
		}

		// After Instantiate or a scene build: wake the new hierarchy if it is active.
		internal void Materialize()
		{
			if (Engine.Building != null) Engine.Defer(Tree(true).SelectMany(g => g.m_Components));
			else if (activeInHierarchy) Propagate(true);
		}

		internal void SetScene(SceneData s)
		{
			m_Scene = s;
			foreach (var ch in transform.m_Children) ch.gameObject.SetScene(s);
		}

		public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
		public Component AddComponent(Type type)
		{
			var added = new List<Component>();
			var c = Add(type, added);
			if (Engine.Building != null) Engine.Defer(added);
			else if (activeInHierarchy) foreach (var x in added) if (x && !x.m_Awoken) x.Activate();
			return c;
		}

		// Adds the component and those it requires, without waking them.
		internal Component Add(Type type, List<Component> added)
		{
			if (type == typeof(Transform)) return null;
			foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
				foreach (var r in new[] { rc.m_Type0, rc.m_Type1, rc.m_Type2 })
					if (r != null && GetComponent(r) == null && !r.IsAbstract) Add(r, added);
			if (type == typeof(RectTransform)) return transform is RectTransform rt ? rt : ReplaceTransform();
			var c = CreateComponent(type);
			added.Add(c);
			return c;
		}

		internal Component CreateComponent(Type type)
		{
			if (type == typeof(RectTransform)) return ReplaceTransform();
			var c = (Component)Activator.CreateInstance(type, true);
			Serial.Defaults(c, 0);
			c.m_GameObject = this;
			m_Components.Add(c);
			if (c is MonoBehaviour mb) Engine.Register(mb);
			return c;
		}

		RectTransform ReplaceTransform()
		{
			var old = transform;
			var rt = new RectTransform { m_GameObject = this };
			old.CopyTo(rt);
			rt.m_Parent = old.m_Parent;
			if (old.m_Parent != null) old.m_Parent.m_Children[old.m_Parent.m_Children.IndexOf(old)] = rt;
			rt.m_Children.AddRange(old.m_Children);
			foreach (var ch in rt.m_Children) ch.m_Parent = rt;
			old.m_Destroyed = true;
			m_Components[0] = rt;
			rt.localPosition = old.m_LocalPosition;
			return rt;
		}

		public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
		public Component GetComponent(Type type)
		{
			foreach (var c in m_Components) if (type.IsInstanceOfType(c) && !c.m_Destroyed) return c;
			return null;
		}
		public Component GetComponent(string type) => m_Components.FirstOrDefault(c => c.GetType().Name == type && !c.m_Destroyed);
		public T[] GetComponents<T>() => Comps(typeof(T)).Cast<T>().ToArray();
		public Component[] GetComponents(Type type) => Comps(type).ToArray();
		public void GetComponents<T>(List<T> results) { results.Clear(); results.AddRange(Comps(typeof(T)).Cast<T>()); }
		internal IEnumerable<Component> Comps(Type type) => m_Components.Where(c => type.IsInstanceOfType(c) && !c.m_Destroyed);

		public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
		public T GetComponentInChildren<T>(bool includeInactive) => (T)(object)GetComponentInChildren(typeof(T), includeInactive);
		public Component GetComponentInChildren(Type type, bool includeInactive = false) => Tree(includeInactive).SelectMany(g => g.Comps(type)).FirstOrDefault();
		public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
		public T[] GetComponentsInChildren<T>(bool includeInactive) => Tree(includeInactive).SelectMany(g => g.Comps(typeof(T))).Cast<T>().ToArray();
		public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) => Tree(includeInactive).SelectMany(g => g.Comps(type)).ToArray();
		public T GetComponentInParent<T>() => GetComponentInParent<T>(false);
		public T GetComponentInParent<T>(bool includeInactive) => (T)(object)GetComponentInParent(typeof(T), includeInactive);
		public Component GetComponentInParent(Type type, bool includeInactive = false) => Parents(includeInactive).SelectMany(g => g.Comps(type)).FirstOrDefault();

		// This object and its descendants, depth first; inactive ones (with their subtrees) only if asked.
		internal IEnumerable<GameObject> Tree(bool includeInactive)
		{
			if (!includeInactive && !activeInHierarchy) yield break;
			var stack = new Stack<Transform>(); stack.Push(transform);
			while (stack.Count > 0)
			{
				var t = stack.Pop();
				if (!includeInactive && !t.m_GameObject.m_ActiveSelf) continue;
				yield return t.m_GameObject;
				for (int i = t.m_Children.Count - 1; i >= 0; i--) stack.Push(t.m_Children[i]);
			}
		}
		IEnumerable<GameObject> Parents(bool includeInactive)
		{
			for (var t = transform; t != null; t = t.m_Parent)
				if (includeInactive || t.m_GameObject.activeInHierarchy) yield return t.m_GameObject;
		}

		// A path "A/B" names an object and its ancestors; a leading '/' anchors it at a root.
		public static GameObject Find(string name)
		{
			var parts = name.Split('/');
			foreach (var g in Engine.AllObjects())
			{
				if (!g.activeInHierarchy || g.name != parts[parts.Length - 1]) continue;
				var t = g.transform; int i = parts.Length - 2;
				for (; i >= 0 && parts[i].Length > 0; i--) { t = t.m_Parent; if (t == null || t.name != parts[i]) break; }
				if (i < 0 || parts[i].Length == 0 && i == 0 && t.m_Parent == null) return g;
			}
			return null;
		}
		/// <summary>
		/// A tag that is not defined just matches nothing here, unlike Unity, which throws for an
		/// undefined tag.
		/// </summary>
		public static GameObject[] FindGameObjectsWithTag(string tag) => Engine.AllObjects().Where(g => g.tag == tag && g.activeInHierarchy).ToArray();

		public void SendMessage(string methodName, object value = null) => Engine.Message(this, methodName, value);

		internal override void DestroyNow()
		{
			if (m_Destroyed) return;
			if (activeInHierarchy) Propagate(false);
			foreach (var ch in transform.m_Children.ToArray()) ch.gameObject.DestroyNow();
			foreach (var c in m_Components.ToArray()) if (!(c is Transform)) c.DestroyNow();
			transform.m_Parent?.m_Children.Remove(transform);
			transform.m_Parent = null;
			transform.m_Destroyed = true;
			m_Destroyed = true;
			Engine.Unregister(this);
		}
	}
}
