// Stand-in for UnityEngine.Component and Behaviour.
using System;
using System.Collections.Generic;
using UnityEngine.StandIn;

namespace UnityEngine
{
	public class Component : Object
	{
		internal GameObject m_GameObject;
		internal bool m_Awoken, m_Deferred;
		public GameObject gameObject => m_GameObject;
		public Transform transform => m_GameObject?.transform;
		public string tag { get => m_GameObject.tag; set => m_GameObject.tag = value; }
		internal override string GetName() => m_GameObject?.name ?? "";
		internal override void SetName(string v) { if (m_GameObject != null) m_GameObject.name = v; }
		/// <summary>
		/// In this stub it is only a string comparison, while Unity's CompareTag also reports an
		/// error when the tag is not defined in the project's tag list.
		/// </summary>
		public bool CompareTag(string t) => m_GameObject.tag == t;

		public T GetComponent<T>() => m_GameObject.GetComponent<T>();
		public Component GetComponent(Type type) => m_GameObject.GetComponent(type);
		public T[] GetComponents<T>() => m_GameObject.GetComponents<T>();
		public Component[] GetComponents(Type type) => m_GameObject.GetComponents(type);
		public void GetComponents<T>(List<T> results) => m_GameObject.GetComponents(results);
		public T GetComponentInChildren<T>(bool includeInactive = false) => m_GameObject.GetComponentInChildren<T>(includeInactive);
		public Component GetComponentInChildren(Type type, bool includeInactive = false) => m_GameObject.GetComponentInChildren(type, includeInactive);
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) => m_GameObject.GetComponentsInChildren<T>(includeInactive);
		public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) => m_GameObject.GetComponentsInChildren(type, includeInactive);
		public T GetComponentInParent<T>(bool includeInactive = false) => m_GameObject.GetComponentInParent<T>(includeInactive);
		public Component GetComponentInParent(Type type, bool includeInactive = false) => m_GameObject.GetComponentInParent(type, includeInactive);
		public void SendMessage(string methodName, object value = null) => m_GameObject.SendMessage(methodName, value);

		// Lifecycle hooks the engine drives; MonoBehaviour turns them into messages.
		internal virtual void Activate() { if (!m_Deferred) m_Awoken = true; }
		internal virtual void Deactivate() { }
		internal override void DestroyNow()
		{
			if (m_Destroyed) return;
			if (this is Transform && !m_GameObject.m_Destroyed) { Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead."); return; }
			Deactivate();
			OnDestroyed();
			m_GameObject.m_Components.Remove(this);
			m_Destroyed = true;
		}
		internal virtual void OnDestroyed() { }
	}

	public class Behaviour : Component
	{
		internal bool m_Enabled = true, m_Live;
		public bool enabled
		{
			get => m_Enabled;
			set
			{
				if (m_Enabled == value) return;
				m_Enabled = value;
				if (m_GameObject == null || !m_Awoken || !m_GameObject.activeInHierarchy) return;
				if (value) Enable(); else Disable();
			}
		}
		public bool isActiveAndEnabled => m_Live;
		internal override void Activate()
		{
			if (m_Deferred) return;
			if (!m_Awoken) { m_Awoken = true; OnAwake(); if (m_Destroyed || !m_GameObject.activeInHierarchy) return; }
			if (m_Enabled && !m_Live) Enable();
		}
		internal override void Deactivate() { if (m_Live) Disable(); }
		void Enable() { m_Live = true; OnEnabled(); }
		void Disable() { m_Live = false; OnDisabled(); }
		internal virtual void OnAwake() { }
		internal virtual void OnEnabled() { }
		internal virtual void OnDisabled() { }
	}
}
