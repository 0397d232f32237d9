// Stand-in for UnityEngine.MonoBehaviour: messages called by name (also private), coroutines, Invoke.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Reflection;
using UnityEngine.StandIn;

namespace UnityEngine
{
	public class MonoBehaviour : Behaviour
	{
		/// <summary>
		/// Only these nine messages are ever looked up and called, so collision, trigger and
		/// rendering callbacks that Unity also sends are never invoked here.
		/// </summary>
		internal enum Msg { Awake, OnEnable, Start, Update, LateUpdate, FixedUpdate, OnDisable, OnDestroy, OnApplicationQuit }
		static readonly Dictionary<Type, Func<MonoBehaviour, object>[]> s_Msgs = new Dictionary<Type, Func<MonoBehaviour, object>[]>();
		Func<MonoBehaviour, object>[] m_Msgs;
		internal bool m_Started, m_StartQueued;

		internal static MethodInfo FindMethod(Type type, string name)
		{
			for (var t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
			{
				var m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
				if (m != null) return m;
			}
			return null;
		}
		Func<MonoBehaviour, object>[] Msgs()
		{
			if (m_Msgs != null) return m_Msgs;
			var type = GetType();
			if (!s_Msgs.TryGetValue(type, out m_Msgs))
			{
				var names = Enum.GetNames(typeof(Msg));
				m_Msgs = new Func<MonoBehaviour, object>[names.Length];
				for (int i = 0; i < names.Length; i++)
				{
					var m = FindMethod(type, names[i]);
					if (m == null || m.ContainsGenericParameters) continue;
					var p = Expression.Parameter(typeof(MonoBehaviour));
					Expression call = Expression.Call(Expression.Convert(p, m.DeclaringType), m);
					call = m.ReturnType == typeof(void) ? Expression.Block(call, Expression.Constant(null)) : Expression.Convert(call, typeof(object));
					m_Msgs[i] = Expression.Lambda<Func<MonoBehaviour, object>>(call, p).Compile();
				}
				s_Msgs[type] = m_Msgs;
			}
			return m_Msgs;
		}
		internal bool Has(Msg m) => Msgs()[(int)m] != null;
		internal object Call(Msg m)
		{
			var f = Msgs()[(int)m];
			if (f == null) return null;
			try { return f(this); }
			catch (Exception e) { Debug.LogException(e, this); return null; }
		}

		internal override void OnAwake() => Call(Msg.Awake);
		internal override void OnEnabled()
		{
			Call(Msg.OnEnable);
			if (!m_Started && !m_StartQueued && m_Live) { m_StartQueued = true; Engine.s_PendingStart.Add(this); }
		}
		internal override void OnDisabled() => Call(Msg.OnDisable);
		internal override void Deactivate() { base.Deactivate(); Engine.StopCoroutines(this, null); }
		internal override void OnDestroyed()
		{
			if (m_Awoken) Call(Msg.OnDestroy);
			Engine.Cancel(this, null);
			Engine.s_Behaviours.Remove(this);
		}
		internal void RunStart()
		{
			m_Started = true;
			if (Call(Msg.Start) is IEnumerator e) StartCoroutine(e);
		}

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			if (routine == null) throw new NullReferenceException("routine is null");
			if (!gameObject.activeInHierarchy)
			{
				Debug.LogError($"Coroutine couldn't be started because the the game object '{name}' is inactive!");
				return null;
			}
			return Engine.Start(this, routine, null);
		}
		public Coroutine StartCoroutine(string methodName) => StartCoroutine(methodName, null);
		public Coroutine StartCoroutine(string methodName, object value)
		{
			var m = value == null ? FindMethod(GetType(), methodName) : GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			var r = m?.Invoke(this, value == null ? null : new[] { value }) as IEnumerator;
			if (r == null) { Debug.LogError($"Coroutine '{methodName}' couldn't be started!"); return null; }
			var c = StartCoroutine(r);
			if (c != null) c.m_Name = methodName;
			return c;
		}
		public void StopCoroutine(Coroutine routine) { if (routine != null) Engine.Stop(routine); }
		public void StopCoroutine(IEnumerator routine) { if (routine != null) Engine.StopCoroutines(this, c => c.m_Routine == routine); }
		public void StopCoroutine(string methodName) => Engine.StopCoroutines(this, c => c.m_Name == methodName);
		public void StopAllCoroutines() => Engine.StopCoroutines(this, null);

		public void Invoke(string methodName, float time) => Engine.Invoke(this, methodName, time);

	}
}
