// Stand-in for DOTween's entry points (DG.Tweening.DOTween, DOVirtual, IDOTweenInit,
// DG.Tweening.Core.DOTweenComponent): the running tweens advance on Engine.FrameStarted by the
// frame's scaled or unscaled time, and stop when their target object is destroyed.
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening.Core;
using UnityEngine;
using UnityEngine.StandIn;

namespace DG.Tweening
{
	public interface IDOTweenInit
	{
		IDOTweenInit SetCapacity(int tweenersCapacity, int sequencesCapacity);
	}

	public class DOTween : IDOTweenInit
	{
		public static Ease defaultEaseType = Ease.OutQuad;
		public static bool defaultAutoKill = true;
		public static bool useSafeMode = true;
		public static float timeScale = 1f;
		static readonly List<Tween> running = new List<Tween>();

		static int lastFrame;

		internal static void Add(Tween t)
		{
			CheckReset();
			running.Add(t);
			Engine.FrameStarted -= Tick;
			Engine.FrameStarted += Tick;
		}
		internal static void Remove(Tween t) { running.Remove(t); }

		// Engine.Reset set the clock back: the tweens of the old run are dropped without callbacks.
		static void CheckReset()
		{
			if (Time.frameCount < lastFrame)
			{
				foreach (Tween t in running) t.active = false;
				running.Clear();
			}
			lastFrame = Time.frameCount;
		}

		static void Tick()
		{
			CheckReset();
			foreach (Tween t in running.ToArray())
			{
				if (!t.active) continue;
				UnityEngine.Object o = t.target as UnityEngine.Object;
				if (!ReferenceEquals(o, null) && o == null) { t.DoKill(); continue; }
				if (!t.playing || t.complete) continue;
				float dt = (t.ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime) * t.timeScale * timeScale;
				// Errors are caught and the tween killed even when useSafeMode is false; DOTween
				// without safe mode lets them propagate.
				try { t.Goto(t.fullPosition + dt); }
				catch (Exception e)
				{
					// As DOTween's safe mode: a tween whose target went missing is killed with a warning.
					Debug.LogWarning("DOTween: a tween was killed after an error: " + e);
					t.DoKill();
					continue;
				}
				if (t.active && t.complete && t.autoKill) t.DoKill();
			}
		}

		/// <summary>
		/// Only useSafeMode is applied here; DOTween also sets its default recycling and log
		/// behaviour from the other two arguments.
		/// </summary>
		public static IDOTweenInit Init(bool? recycleAllByDefault = null, bool? useSafeMode = null, LogBehaviour? logBehaviour = null)
		{
			if (useSafeMode.HasValue) DOTween.useSafeMode = useSafeMode.Value;
			return new DOTween();
		}
		/// <summary>
		/// Both capacities are ignored here; DOTween sets its maximum tweener and sequence pool
		/// sizes from them.
		/// </summary>
		public IDOTweenInit SetCapacity(int tweenersCapacity, int sequencesCapacity) { return this; }
		public static void SetTweensCapacity(int tweenersCapacity, int sequencesCapacity) { }

		public static Sequence Sequence() { return new Sequence(); }

		public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration) { return new ValueTweener<float>(getter, setter, endValue, duration); }

		// Kills the running tweens with this target; returns how many.
		public static int Kill(object targetOrId, bool complete = false)
		{
			int n = 0;
			foreach (Tween t in running.ToArray())
				if (t.active && Equals(t.target, targetOrId)) { t.Kill(complete); n++; }
			return n;
		}
		public static int KillAll(bool complete = false)
		{
			int n = running.Count;
			foreach (Tween t in running.ToArray()) t.Kill(complete);
			return n;
		}
		public static bool IsTweening(object targetOrId, bool alsoCheckIfIsPlaying = false)
		{
			foreach (Tween t in running)
				if (t.active && Equals(t.target, targetOrId) && (!alsoCheckIfIsPlaying || t.IsPlaying())) return true;
			return false;
		}
	}

	public static class DOVirtual
	{
		public static Tweener Float(float from, float to, float duration, TweenCallback<float> onVirtualUpdate)
		{
			float v = from;
			return DOTween.To(() => v, x => { v = x; onVirtualUpdate(v); }, to, duration);
		}
		public static float EasedValue(float from, float to, float lifetimePercentage, Ease easeType)
		{
			return from + (to - from) * EaseCalc.Evaluate(easeType, lifetimePercentage, 1.70158f);
		}
		public static float EasedValue(float from, float to, float lifetimePercentage, Ease easeType, float overshoot)
		{
			return from + (to - from) * EaseCalc.Evaluate(easeType, lifetimePercentage, overshoot);
		}
		public static Tween DelayedCall(float delay, TweenCallback callback, bool ignoreTimeScale = true)
		{
			return DOTween.Sequence().AppendInterval(delay).OnStepComplete(callback).SetUpdate(UpdateType.Normal, ignoreTimeScale);
		}
	}
}

namespace DG.Tweening.Core
{
	// The hidden object that runs the coroutines of WaitForCompletion.
	public class DOTweenComponent : MonoBehaviour
	{
		static DOTweenComponent instance;
		internal static YieldInstruction Wait(Func<bool> waiting)
		{
			if (instance == null)
			{
				var go = new GameObject("[DOTween]");
				DontDestroyOnLoad(go);
				instance = go.AddComponent<DOTweenComponent>();
			}
			return instance.StartCoroutine(WaitWhile(waiting));
		}
		static IEnumerator WaitWhile(Func<bool> waiting)
		{
			while (waiting()) yield return null;
		}
	}
}
