// Stand-in for UnityEngine.Events (UnityAction, UnityEvent and its generic forms): runtime listeners, and a
// scene's persistent listeners, which Instantiate copies with the object they call.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);
	public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
	public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);

	/// <summary>A listener set in the scene: a method without arguments of an object.</summary>
	[Serializable]
	public class PersistentCall
	{
		public Object target;
		public string method;
	}

	[Serializable]
	public abstract class UnityEventBase
	{
		protected readonly List<Delegate> listeners = new List<Delegate>();
		[SerializeField] List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();
		/// <summary>What the inspector sets (the Player's scene builders use it): it follows its object through Instantiate.</summary>
		public void AddPersistentListener(Object target, string method) { m_PersistentCalls.Add(new PersistentCall { target = target, method = method }); }
		protected void InvokePersistent()
		{
			foreach (var call in m_PersistentCalls.ToArray())
				if (call.target) call.target.GetType().GetMethod(call.method, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic, null, Type.EmptyTypes, null).Invoke(call.target, null);
		}
		public void RemoveAllListeners() { listeners.Clear(); }
		public int GetListenerCount() { return listeners.Count; }
		protected void Add(Delegate d) { if (d != null) listeners.Add(d); }
		protected void Remove(Delegate d) { listeners.Remove(d); }
		// A copy, so listeners may add or remove listeners while the event runs.
		protected Delegate[] Snapshot() { return listeners.ToArray(); }
	}

	[Serializable]
	public class UnityEvent : UnityEventBase
	{
		public void AddListener(UnityAction call) { Add(call); }
		public void RemoveListener(UnityAction call) { Remove(call); }
		public void Invoke() { foreach (UnityAction a in Snapshot()) a(); InvokePersistent(); }
	}

	[Serializable]
	public class UnityEvent<T0> : UnityEventBase
	{
		public void AddListener(UnityAction<T0> call) { Add(call); }
		public void RemoveListener(UnityAction<T0> call) { Remove(call); }
		public void Invoke(T0 arg0) { foreach (UnityAction<T0> a in Snapshot()) a(arg0); }
	}

	[Serializable]
	public class UnityEvent<T0, T1> : UnityEventBase
	{
		public void AddListener(UnityAction<T0, T1> call) { Add(call); }
		public void RemoveListener(UnityAction<T0, T1> call) { Remove(call); }
		public void Invoke(T0 arg0, T1 arg1) { foreach (UnityAction<T0, T1> a in Snapshot()) a(arg0, arg1); }
	}
}
