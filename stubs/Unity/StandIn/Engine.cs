// Stand-in for the Unity player loop: frames, Start/Update/LateUpdate, coroutines, Invoke, end-of-frame destroy, scene builds.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine.StandIn
{
	public static class Engine
	{
		/// <summary>Raised each frame after Time advanced, before Start/Update.</summary>
		public static event Action FrameStarted;
		/// <summary>Raised after LateUpdate and WaitForEndOfFrame coroutines, before the destroy flush.</summary>
		public static event Action FrameEnded;
		/// <summary>Folders Resources.Load reads from.</summary>
		public static List<string> ResourceRoots { get; } = new List<string>();
		/// <summary>Where Debug writes (null: silent).</summary>
		public static TextWriter LogOutput = Console.Out;
		/// <summary>Set by Application.Quit.</summary>
		public static bool QuitRequested { get; set; }
		/// <summary>The code the game quit with (Application.Quit).</summary>
		public static int ExitCode { get; internal set; }

		/// <summary>Registers the code that builds a scene (replacing one of the same name); SceneManager.LoadScene(Async) runs it. Build index = registration order.</summary>
		public static void RegisterScene(string name, Action builder) => SceneManager.Register(name, builder);

		internal static readonly List<GameObject> s_Objects = new List<GameObject>();
		internal static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
		internal static readonly List<MonoBehaviour> s_PendingStart = new List<MonoBehaviour>();
		internal static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
		internal static readonly List<AsyncOperation> s_Operations = new List<AsyncOperation>();
		static readonly List<(Object obj, float at)> s_Destroy = new List<(Object, float)>();
		static readonly List<Invocation> s_Invokes = new List<Invocation>();
		class Invocation { public MonoBehaviour owner; public string name; public float at; }

		// Scene build in progress: components added now are woken when the builder ends.
		internal static SceneData Building;
		internal static List<Component> Built = new List<Component>();
		internal static void Defer(IEnumerable<Component> cs) { foreach (var c in cs) { c.m_Deferred = true; Built.Add(c); } }

		internal static void Register(GameObject go) { go.m_Scene = Building ?? SceneManager.Active; s_Objects.Add(go); }
		internal static void Unregister(GameObject go) => s_Objects.Remove(go);
		internal static void Register(MonoBehaviour mb) => s_Behaviours.Add(mb);
		internal static IEnumerable<GameObject> AllObjects() => s_Objects.Where(g => !g.m_Destroyed);
		internal static IEnumerable<GameObject> Roots() => AllObjects().Where(g => g.transform.m_Parent == null);
		internal static IEnumerable<Object> Find(Type type, bool includeInactive) =>
			AllObjects().Where(g => includeInactive || g.activeInHierarchy)
				.SelectMany(g => g.Comps(type).Cast<Object>()
				.Concat(type.IsInstanceOfType(g) ? new Object[] { g } : new Object[0]));

		/// <summary>
		/// A fixed 1/60 s step whatever real time passes, unlike Unity, whose frame delta follows
		/// the measured time between frames.
		/// </summary>
		static float Dt => 1f / 60;

		/// <summary>One frame: 1/60 s scaled by Time.timeScale.</summary>
		public static void Step()
		{
			Time.Advance(Dt);
			SceneManager.ProcessPending();
			foreach (var op in s_Operations.ToArray())
				if (op.allowSceneActivation && op.m_StartFrame < Time.frameCount)
				{
					s_Operations.Remove(op);
					op.m_Activate?.Invoke();
					op.SetDone();
				}
			Safe(FrameStarted);
			RunStarts();
			// These coroutines resume before the frame's FixedUpdate calls here, unlike Unity,
			// which resumes WaitForFixedUpdate after FixedUpdate and the physics step.
			foreach (var c in s_Coroutines.ToArray()) if (!c.m_Done && c.m_Wait is WaitForFixedUpdate && c.m_YieldFrame < Time.frameCount) Advance(c);
			// FixedUpdate runs exactly once per frame here, unlike Unity, which runs it zero or
			// more times a frame at its fixed timestep.
			Each(MonoBehaviour.Msg.FixedUpdate);
			Each(MonoBehaviour.Msg.Update);
			foreach (var inv in s_Invokes.ToArray())
				if (inv.at <= Time.time && s_Invokes.Contains(inv))
				{
					s_Invokes.Remove(inv);
					if (inv.owner) CallByName(inv.owner, inv.name);
				}
			foreach (var c in s_Coroutines.ToArray()) if (!c.m_Done && Ready(c)) Advance(c);
			Each(MonoBehaviour.Msg.LateUpdate);
			foreach (var c in s_Coroutines.ToArray())
				if (!c.m_Done && c.m_Wait is WaitForEndOfFrame && (c.m_YieldFrame < Time.frameCount || !c.m_YieldAtEnd)) { s_AtEnd = true; Advance(c); s_AtEnd = false; }
			Safe(FrameEnded);
			FlushDestroy();
		}
		static bool s_AtEnd;

		public static void Run(int frames) { for (int i = 0; i < frames; i++) Step(); }

		/// <summary>Steps until done() holds (checked before each frame); false if maxGameSeconds of game time pass first.</summary>
		public static bool RunUntil(Func<bool> done, float maxGameSeconds)
		{
			float end = Time.unscaledTime + maxGameSeconds;
			while (!done())
			{
				if (Time.unscaledTime >= end) return false;
				Step();
			}
			return true;
		}

		/// <summary>Destroys every object and clears all engine state; time goes back to 0.</summary>
		public static void Reset()
		{
			foreach (var mb in s_Behaviours.ToArray()) if (mb && mb.m_Live) mb.Call(MonoBehaviour.Msg.OnApplicationQuit);
			PlayerPrefs.Save();
			foreach (var go in Roots().ToArray()) go.DestroyNow();
			s_Objects.Clear(); s_Behaviours.Clear(); s_PendingStart.Clear(); s_Coroutines.Clear(); s_Operations.Clear(); s_Destroy.Clear(); s_Invokes.Clear();
			Building = null; Built.Clear();
			SceneManager.ResetState();
			Resources.s_Cache.Clear();
			PlayerPrefs.s_Data = null;
			Time.ResetClock();
			Device.ResetState();
			QuitRequested = false;
		}

		static void Safe(Action a)
		{
			if (a == null) return;
			foreach (Action h in a.GetInvocationList())
				try { h(); } catch (Exception e) { Debug.LogException(e); }
		}

		static void RunStarts()
		{
			while (s_PendingStart.Count > 0)
			{
				var list = s_PendingStart.ToArray();
				s_PendingStart.Clear();
				foreach (var mb in list)
				{
					mb.m_StartQueued = false;
					if (mb.m_Destroyed || mb.m_Started || !mb.m_Live) continue;
					mb.RunStart();
				}
			}
		}

		static void Each(MonoBehaviour.Msg m)
		{
			foreach (var mb in s_Behaviours.ToArray())
				if (mb.m_Live && mb.m_Started && !mb.m_Destroyed && mb.Has(m)) mb.Call(m);
		}

		internal static void OnQuit()
		{
			foreach (var mb in s_Behaviours.ToArray()) if (mb.m_Live) mb.Call(MonoBehaviour.Msg.OnApplicationQuit);
			PlayerPrefs.Save();
			QuitRequested = true;
		}

		// ---- coroutines ----
		internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string name)
		{
			var c = new Coroutine { m_Owner = owner, m_Routine = routine, m_Name = name };
			c.m_Stack.Push(routine);
			s_Coroutines.Add(c);
			Advance(c);
			return c;
		}

		static bool Ready(Coroutine c)
		{
			switch (c.m_Wait)
			{
				case WaitForEndOfFrame _: case WaitForFixedUpdate _: case Coroutine _: return false;
				case WaitForSeconds _: return c.m_YieldFrame < Time.frameCount && Time.time >= c.m_ResumeAt;
				case YieldInstruction y: return c.m_YieldFrame < Time.frameCount && !y.Waiting;
				default: return c.m_YieldFrame < Time.frameCount;
			}
		}

		// Runs the coroutine until its next yield; nested enumerators run inline, as in Unity.
		static void Advance(Coroutine c)
		{
			c.m_Wait = null;
			while (!c.m_Done)
			{
				if (c.m_Stack.Count == 0) { Finish(c); return; }
				var top = c.m_Stack.Peek();
				bool more;
				try { more = top.MoveNext(); }
				catch (Exception e) { Debug.LogException(e, c.m_Owner); Finish(c); return; }
				if (c.m_Done) return;
				if (!more) { c.m_Stack.Pop(); continue; }
				var y = top.Current;
				if (y is IEnumerator e2) { c.m_Stack.Push(e2); continue; }
				if (y is Coroutine o)
				{
					if (o.m_Done) continue;
					(o.m_Waiters ??= new List<Coroutine>()).Add(c);
				}
				c.m_Wait = y;
				c.m_YieldFrame = Time.frameCount;
				c.m_YieldAtEnd = s_AtEnd;
				if (y is WaitForSeconds ws) c.m_ResumeAt = Time.time + ws.m_Seconds;
				return;
			}
		}

		static void Finish(Coroutine c)
		{
			c.m_Done = true;
			s_Coroutines.Remove(c);
			if (c.m_Waiters == null) return;
			foreach (var w in c.m_Waiters) if (!w.m_Done && w.m_Wait == c) Advance(w);
		}

		internal static void Stop(Coroutine c) { c.m_Done = true; s_Coroutines.Remove(c); }
		internal static void StopCoroutines(MonoBehaviour owner, Func<Coroutine, bool> match)
		{
			foreach (var c in s_Coroutines.ToArray()) if (c.m_Owner == (object)owner && (match == null || match(c))) Stop(c);
		}

		// ---- Invoke ----
		internal static void Invoke(MonoBehaviour owner, string name, float time) =>
			s_Invokes.Add(new Invocation { owner = owner, name = name, at = Time.time + time });
		internal static void Cancel(MonoBehaviour owner, string name) => s_Invokes.RemoveAll(i => i.owner == (object)owner && (name == null || i.name == name));
		static void CallByName(MonoBehaviour mb, string name)
		{
			var m = MonoBehaviour.FindMethod(mb.GetType(), name);
			if (m == null) { Debug.LogError($"Trying to Invoke method: {mb.GetType().Name}.{name} couldn't be called."); return; }
			try { m.Invoke(mb, null); } catch (TargetInvocationException e) { Debug.LogException(e.InnerException, mb); }
		}

		/// <summary>Calls a method by name on every MonoBehaviour of the object (as SendMessage); other stand-ins use it for physics messages.</summary>
		internal static void Message(GameObject go, string name, object arg)
		{
			foreach (var mb in go.GetComponents<MonoBehaviour>())
			{
				var m = arg == null ? MonoBehaviour.FindMethod(mb.GetType(), name) : mb.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
				// A behaviour without the method is skipped silently, unlike SendMessage with its
				// default RequireReceiver option, which logs an error when no component receives
				// the message.
				if (m == null) continue;
				try { m.Invoke(mb, m.GetParameters().Length == 0 ? null : new[] { arg }); }
				catch (TargetInvocationException e) { Debug.LogException(e.InnerException, mb); }
			}
		}

		// ---- destroy ----
		internal static void QueueDestroy(Object obj, float t) => s_Destroy.Add((obj, Time.time + t));
		static void FlushDestroy()
		{
			if (s_Destroy.Count == 0) return;
			var due = s_Destroy.Where(d => d.at <= Time.time).ToList();
			s_Destroy.RemoveAll(d => d.at <= Time.time);
			foreach (var d in due) if (d.obj) d.obj.DestroyNow();
		}

		// ---- scene builds and placeholders ----
		internal static void Build(SceneData scene, Action builder)
		{
			var outer = Building; var outerBuilt = Built;
			Building = scene; Built = new List<Component>();
			try { builder(); }
			catch (Exception e) { Debug.LogException(e); }
			finally { Building = outer; }
			var added = Built; Built = outerBuilt;
			foreach (var c in added.ToArray()) if (c) Placeholders.Fill(c, new HashSet<Type>(), added);
			foreach (var c in added) c.m_Deferred = false;
			foreach (var c in added) if (c && !c.m_Awoken && c.gameObject.activeInHierarchy) c.Activate();
		}

		/// <summary>Gives every null serialized Object reference of each component under root a blank placeholder (DESIGN.md).</summary>
		public static void FillPlaceholders(GameObject root)
		{
			var added = new List<Component>();
			foreach (var g in root.Tree(true).ToArray())
				foreach (var c in g.m_Components.ToArray()) Placeholders.Fill(c, new HashSet<Type>(), added);
			if (Building != null) Defer(added);
			else foreach (var c in added) if (c && !c.m_Awoken && c.gameObject.activeInHierarchy) c.Activate();
		}
	}
}
