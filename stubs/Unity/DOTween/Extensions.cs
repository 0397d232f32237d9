// Stand-in for DOTween's tween settings and controls (DG.Tweening.TweenSettingsExtensions,
// TweenExtensions).
using DG.Tweening.Core;
using UnityEngine;

namespace DG.Tweening
{
	public static class TweenSettingsExtensions
	{
		public static T SetEase<T>(this T t, Ease ease) where T : Tween { if (t != null) t.ease = ease; return t; }
		/// <summary>
		/// The overshoot value feeds only the Back eases in this stub (see EaseCalc). DOTween also
		/// reads it as the amplitude of the Elastic eases.
		/// </summary>
		public static T SetEase<T>(this T t, Ease ease, float overshoot) where T : Tween { if (t != null) { t.ease = ease; t.overshoot = overshoot; } return t; }
		public static T SetDelay<T>(this T t, float delay) where T : Tween { if (t != null && !t.started) t.delay = delay; return t; }
		public static T SetLoops<T>(this T t, int loops, LoopType loopType = LoopType.Restart) where T : Tween
		{
			if (t != null && !t.started) { t.loops = loops == 0 ? 1 : loops < 0 ? -1 : loops; t.loopType = loopType; }
			return t;
		}
		public static T SetAutoKill<T>(this T t, bool autoKillOnCompletion = true) where T : Tween { if (t != null) t.autoKill = autoKillOnCompletion; return t; }
		public static T SetTarget<T>(this T t, object target) where T : Tween { if (t != null) t.target = target; return t; }
		public static T SetRelative<T>(this T t, bool isRelative = true) where T : Tween { if (t != null && !t.started) t.isRelative = isRelative; return t; }
		public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween { if (t != null) t.ignoreTimeScale = isIndependentUpdate; return t; }
		/// <summary>
		/// The update type is not read in this stub, and only the independent-update flag is kept.
		/// DOTween instead runs the tween in the Late, Fixed or Manual loop that the argument
		/// names.
		/// </summary>
		public static T SetUpdate<T>(this T t, UpdateType updateType, bool isIndependentUpdate = false) where T : Tween { if (t != null) t.ignoreTimeScale = isIndependentUpdate; return t; }
		public static T OnStart<T>(this T t, TweenCallback action) where T : Tween { if (t != null) t.onStart = action; return t; }
		public static T OnUpdate<T>(this T t, TweenCallback action) where T : Tween { if (t != null) t.onUpdate = action; return t; }
		public static T OnStepComplete<T>(this T t, TweenCallback action) where T : Tween { if (t != null) t.onStepComplete = action; return t; }
		public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { if (t != null) t.onComplete = action; return t; }
		public static T OnKill<T>(this T t, TweenCallback action) where T : Tween { if (t != null) t.onKill = action; return t; }
		// Plays from the given value to the current one, which is set at once.
		public static T From<T>(this T t, bool isRelative = false) where T : Tweener { if (t != null && t.active && !t.started) t.SetFrom(isRelative); return t; }
	}

	public static class TweenExtensions
	{
		public static bool IsActive(this Tween t) { return t != null && t.active; }
		public static bool IsPlaying(this Tween t) { return t != null && t.active && t.playing && !t.complete; }
		public static bool IsComplete(this Tween t) { return t != null && t.active && t.complete; }
		public static float Duration(this Tween t, bool includeLoops = true)
		{
			if (t == null) return 0f;
			return !includeLoops ? t.duration : t.loops < 0 ? float.PositiveInfinity : t.duration * t.loops;
		}
		public static float Elapsed(this Tween t, bool includeLoops = true)
		{
			if (t == null) return 0f;
			float e = Mathf.Max(0f, t.fullPosition - t.delay);
			return includeLoops || t.duration <= 0f ? e : e - t.completedLoops * t.duration;
		}
		public static void Kill(this Tween t, bool complete = false)
		{
			if (t == null || !t.active || t.parent != null) return;
			if (complete) t.Complete();
			if (!t.active) return;
			var s = t as Sequence;
			if (s != null) s.KillChildren();
			t.DoKill();
		}
		public static void Complete(this Tween t)
		{
			if (t == null || !t.active || t.parent != null || t.complete || t.loops < 0) return;
			t.Goto(t.FullDuration);
			if (t.active && t.complete && t.autoKill) t.Kill();
		}
		public static T Play<T>(this T t) where T : Tween
		{
			if (t != null && t.active) t.playing = true;
			return t;
		}
		public static T Pause<T>(this T t) where T : Tween { if (t != null) t.playing = false; return t; }
		// Back to the start values and playing again.
		public static void Restart(this Tween t, bool includeDelay = true)
		{
			if (t == null || !t.active || t.parent != null) return;
			t.ResetState();
			if (t.started) t.ApplyLoop(0, 0f);
			if (!includeDelay) t.fullPosition = t.delay;
			t.Play();
		}
		public static void Rewind(this Tween t, bool includeDelay = true)
		{
			if (t == null || !t.active || t.parent != null) return;
			t.ResetState();
			if (t.started) t.ApplyLoop(0, 0f);
			t.playing = false;
		}
		public static YieldInstruction WaitForCompletion(this Tween t)
		{
			if (t == null || !t.active) return null;
			return DOTweenComponent.Wait(() => t.active && !t.complete);
		}
	}
}
