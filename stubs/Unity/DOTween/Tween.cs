// Stand-in for DOTween's tweens (DG.Tweening.Tween, Tweener, Sequence): they run on the engine
// stand-in's frames (see DOTween.cs), interpolate with the chosen ease and fire their callbacks.
using System;
using System.Collections.Generic;
using DG.Tweening.Core;
using UnityEngine;

namespace DG.Tweening
{
	public abstract class Tween
	{
		public object target;
		public float timeScale = 1f;
		internal float delay, duration, overshoot = 1.70158f, fullPosition;
		internal int loops = 1, completedLoops;
		internal LoopType loopType;
		internal Ease ease = DOTween.defaultEaseType;
		internal bool autoKill = DOTween.defaultAutoKill, ignoreTimeScale, isRelative;
		internal bool active = true, playing = true, started, startFired, complete;
		internal TweenCallback onStart, onUpdate, onStepComplete, onComplete, onKill;
		internal Sequence parent;

		protected Tween() { DOTween.Add(this); }

		internal float FullDuration { get { return delay + duration * (loops < 0 ? 1 : loops); } }
		internal abstract void Startup();
		internal abstract void ApplyLoop(int loop, float pos);
		internal virtual void ResetState() { complete = false; completedLoops = 0; fullPosition = 0f; }

		// Goes to a time counted from the start including the delay, setting values and firing callbacks.
		internal void Goto(float full)
		{
			fullPosition = full;
			if (full < delay) return;
			if (!started) { started = true; Startup(); }
			if (!startFired) { startFired = true; Fire(onStart); if (!active) return; }
			float t = full - delay;
			int prevLoops = completedLoops, loop;
			float pos;
			bool done = loops >= 0 && (duration <= 0f || t >= duration * loops) || duration <= 0f;
			if (done) { loop = Math.Max(0, loops - 1); pos = duration; completedLoops = Math.Max(1, loops); }
			else { loop = (int)(t / duration); pos = t - loop * duration; completedLoops = loop; }
			ApplyLoop(loop, pos);
			Fire(onUpdate);
			for (int i = prevLoops; i < completedLoops && active && !complete; i++) Fire(onStepComplete);
			if (done && !complete && active && fullPosition == full) { complete = true; Fire(onComplete); }
		}

		internal void Fire(TweenCallback callback)
		{
			if (callback == null) return;
			// As DOTween's safe mode: an error inside a callback is logged, the tween goes on.
			try { callback(); }
			catch (Exception e) { Debug.LogWarning("DOTween: an error inside a tween callback was taken care of: " + e); }
		}

		internal void DoKill()
		{
			if (!active) return;
			active = false;
			DOTween.Remove(this);
			Fire(onKill);
		}
	}

	public abstract class Tweener : Tween
	{
		internal abstract void SetAt(float eased, int increments);
		internal abstract void SetFrom(bool relative);
		internal override void ApplyLoop(int loop, float pos)
		{
			float u = duration > 0f ? pos / duration : 1f;
			if (loopType == LoopType.Yoyo && (loop & 1) == 1) u = 1f - u;
			SetAt(EaseCalc.Evaluate(ease, u, overshoot), loopType == LoopType.Incremental ? loop : 0);
		}
	}

	// A tween of one value through a getter and a setter (DOTween's TweenerCore).
	internal sealed class ValueTweener<T> : Tweener
	{
		readonly DOGetter<T> get;
		readonly DOSetter<T> set;
		T start, end;
		internal Action startup;

		public ValueTweener(DOGetter<T> getter, DOSetter<T> setter, T endValue, float duration)
		{
			get = getter; set = setter; end = endValue; this.duration = Math.Max(0f, duration);
		}
		internal override void Startup()
		{
			if (startup != null) startup();
			start = get();
			if (isRelative) end = Ops<T>.Add(start, end);
		}
		internal override void SetFrom(bool relative)
		{
			if (startup != null) startup();
			T current = get();
			start = relative ? Ops<T>.Add(current, end) : end;
			end = current;
			started = true;
			set(start);
		}
		// Incremental loops go on from where the previous loop ended.
		internal override void SetAt(float eased, int increments) { set(Ops<T>.Lerp(start, end, increments + eased)); }
	}

	internal static class Ops<T>
	{
		/// <summary>
		/// Only float, Vector2, Vector3, Color and Quaternion are handled. Any other type makes the
		/// first use of Ops throw, whereas DOTween has plugins for more types, such as int, string
		/// and Rect.
		/// </summary>
		public static readonly Func<T, T, float, T> Lerp;
		public static readonly Func<T, T, T> Add;
		static Ops()
		{
			object lerp = null, add = null;
			Type t = typeof(T);
			if (t == typeof(float)) { lerp = (Func<float, float, float, float>)((a, b, k) => a + (b - a) * k); add = (Func<float, float, float>)((a, b) => a + b); }
			else if (t == typeof(Vector2)) { lerp = (Func<Vector2, Vector2, float, Vector2>)((a, b, k) => a + (b - a) * k); add = (Func<Vector2, Vector2, Vector2>)((a, b) => a + b); }
			else if (t == typeof(Vector3)) { lerp = (Func<Vector3, Vector3, float, Vector3>)((a, b, k) => a + (b - a) * k); add = (Func<Vector3, Vector3, Vector3>)((a, b) => a + b); }
			else if (t == typeof(Color)) { lerp = (Func<Color, Color, float, Color>)((a, b, k) => a + (b - a) * k); add = (Func<Color, Color, Color>)((a, b) => a + b); }
			else if (t == typeof(Quaternion)) { lerp = (Func<Quaternion, Quaternion, float, Quaternion>)((a, b, k) => Quaternion.SlerpUnclamped(a, b, k)); add = (Func<Quaternion, Quaternion, Quaternion>)((a, b) => a * b); }
			else throw new NotSupportedException("DOTween stand-in: no tweening of " + t);
			Lerp = (Func<T, T, float, T>)lerp;
			Add = (Func<T, T, T>)add;
		}
	}

	public sealed class Sequence : Tween
	{
		sealed class Item { public float at; public Tween tween; public TweenCallback callback; public bool fired; }
		readonly List<Item> items = new List<Item>();
		float lastInsert;
		int curLoop;

		internal Sequence() { }

		internal Sequence Add(float at, Tween t, TweenCallback callback)
		{
			if (t != null)
			{
				if (!t.active || t.parent != null) return this;
				DOTween.Remove(t);
				t.parent = this;
				if (t.loops < 0) t.loops = 1;
			}
			var item = new Item { at = at, tween = t, callback = callback };
			int i = items.Count;
			while (i > 0 && items[i - 1].at > at) i--;
			items.Insert(i, item);
			duration = Math.Max(duration, at + (t != null ? t.FullDuration : 0f));
			return this;
		}
		public Sequence Append(Tween t) { lastInsert = duration; return Add(duration, t, null); }
		public Sequence Join(Tween t) { return Add(lastInsert, t, null); }
		public Sequence Insert(float atPosition, Tween t) { lastInsert = atPosition; return Add(atPosition, t, null); }
		public Sequence Prepend(Tween t)
		{
			if (t == null || !t.active || t.parent != null) return this;
			float shift = t.FullDuration;
			foreach (Item i in items) i.at += shift;
			duration += shift;
			lastInsert = 0f;
			return Add(0f, t, null);
		}
		public Sequence AppendInterval(float interval) { duration += Math.Max(0f, interval); return this; }
		public Sequence AppendCallback(TweenCallback callback) { return Add(duration, null, callback); }
		public Sequence InsertCallback(float atPosition, TweenCallback callback) { return Add(atPosition, null, callback); }

		internal override void Startup() { }
		internal override void ResetState()
		{
			base.ResetState();
			curLoop = 0;
			ResetItems();
		}
		void ResetItems()
		{
			foreach (Item i in items) { i.fired = false; if (i.tween != null) i.tween.ResetState(); }
		}
		internal override void ApplyLoop(int loop, float pos)
		{
			bool yoyo = loopType == LoopType.Yoyo;
			while (curLoop < loop)
			{
				// Finish the loop that ended, then start the next one over (Yoyo plays it backwards).
				To(yoyo && (curLoop & 1) == 1 ? 0f : duration);
				curLoop++;
				if (!yoyo) { ResetItems(); To(0f); }
			}
			To(yoyo && (loop & 1) == 1 ? duration - pos : pos);
		}
		void To(float time)
		{
			foreach (Item i in items.ToArray())
			{
				if (!active) return;
				if (i.callback != null)
				{
					if (!i.fired && time >= i.at) { i.fired = true; Fire(i.callback); }
					continue;
				}
				Tween t = i.tween;
				float local = time - i.at;
				if (local < 0f && !t.started) continue;
				if (t.complete && local >= t.FullDuration) continue;
				t.Goto(Math.Min(Math.Max(local, 0f), t.FullDuration));
			}
		}
		internal void KillChildren()
		{
			foreach (Item i in items) if (i.tween != null) { var s = i.tween as Sequence; if (s != null) s.KillChildren(); i.tween.active = false; }
		}
	}

	internal static class EaseCalc
	{
		public static float Evaluate(Ease ease, float t, float overshoot)
		{
			int e = (int)ease;
			if (ease == Ease.Unset) return Evaluate(DOTween.defaultEaseType == Ease.Unset ? Ease.OutQuad : DOTween.defaultEaseType, t, overshoot);
			// The Flash eases and INTERNAL_Custom return t unchanged in this stub, so they play
			// linearly. DOTween flashes for the Flash eases and evaluates the custom curve for
			// INTERNAL_Custom.
			if (e < (int)Ease.InSine || e > (int)Ease.InOutBounce) return ease == Ease.INTERNAL_Zero ? 1f : t;
			int family = (e - 2) / 3, kind = (e - 2) % 3;
			if (kind == 0) return In(family, t, overshoot);
			if (kind == 1) return 1f - In(family, 1f - t, overshoot);
			return t < 0.5f ? In(family, 2f * t, overshoot) / 2f : 1f - In(family, 2f - 2f * t, overshoot) / 2f;
		}
		static float In(int family, float x, float s)
		{
			switch (family)
			{
				case 0: return 1f - (float)Math.Cos(x * Math.PI / 2);
				case 1: return x * x;
				case 2: return x * x * x;
				case 3: return x * x * x * x;
				case 4: return x * x * x * x * x;
				case 5: return x <= 0f ? 0f : (float)Math.Pow(2, 10 * x - 10);
				case 6: return 1f - (float)Math.Sqrt(Math.Max(0f, 1f - x * x));
				// The overshoot value is not used as an amplitude here, and the period is fixed.
				// DOTween takes both the amplitude and the period from the tween's ease settings
				// for Elastic eases.
				case 7: return x <= 0f || x >= 1f ? x : -(float)(Math.Pow(2, 10 * x - 10) * Math.Sin((10 * x - 10.75) * 2 * Math.PI / 3));
				case 8: return x * x * ((s + 1f) * x - s);
				default: return 1f - OutBounce(1f - x);
			}
		}
		static float OutBounce(float x)
		{
			const float n = 7.5625f, d = 2.75f;
			if (x < 1f / d) return n * x * x;
			if (x < 2f / d) { x -= 1.5f / d; return n * x * x + 0.75f; }
			if (x < 2.5f / d) { x -= 2.25f / d; return n * x * x + 0.9375f; }
			x -= 2.625f / d;
			return n * x * x + 0.984375f;
		}
	}
}
