// Stand-in for DOTween's shortcut extensions (DG.Tweening.ShortcutExtensions on Transform, and
// DOTweenModuleUI on RectTransform, Graphic, Image, CanvasGroup): each tween targets the object.
using System;
using System.Collections.Generic;
using DG.Tweening.Core;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
	public static class ShortcutExtensions
	{
		internal static Tweener Make<T>(object target, DOGetter<T> getter, DOSetter<T> setter, T endValue, float duration, Action startup = null)
		{
			return new ValueTweener<T>(getter, setter, endValue, duration) { target = target, startup = startup };
		}

		/// <summary>
		/// snapping is not read here or in the other shortcuts that take it. DOTween rounds the
		/// tweened values to whole numbers when it is true.
		/// </summary>
		public static Tweener DOMove(this Transform t, Vector3 endValue, float duration, bool snapping = false) { return Make(t, () => t.position, v => t.position = v, endValue, duration); }
		public static Tweener DOMoveY(this Transform t, float endValue, float duration, bool snapping = false) { return Make(t, () => t.position.y, v => { Vector3 p = t.position; p.y = v; t.position = p; }, endValue, duration); }
		public static Tweener DOLocalMove(this Transform t, Vector3 endValue, float duration, bool snapping = false) { return Make(t, () => t.localPosition, v => t.localPosition = v, endValue, duration); }
		public static Tweener DOLocalMoveY(this Transform t, float endValue, float duration, bool snapping = false) { return Make(t, () => t.localPosition.y, v => { Vector3 p = t.localPosition; p.y = v; t.localPosition = p; }, endValue, duration); }
		public static Tweener DOScale(this Transform t, Vector3 endValue, float duration) { return Make(t, () => t.localScale, v => t.localScale = v, endValue, duration); }
		public static Tweener DOScale(this Transform t, float endValue, float duration) { return DOScale(t, new Vector3(endValue, endValue, endValue), duration); }
		public static Tweener DOScaleX(this Transform t, float endValue, float duration) { return Make(t, () => t.localScale.x, v => { Vector3 s = t.localScale; s.x = v; t.localScale = s; }, endValue, duration); }
		public static Tweener DOScaleY(this Transform t, float endValue, float duration) { return Make(t, () => t.localScale.y, v => { Vector3 s = t.localScale; s.y = v; t.localScale = s; }, endValue, duration); }
		public static Tweener DORotateQuaternion(this Transform t, Quaternion endValue, float duration) { return Make(t, () => t.rotation, v => t.rotation = v, endValue, duration); }

		public static Tweener DORotate(this Transform t, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
		{
			switch (mode)
			{
				case RotateMode.FastBeyond360: return Make(t, () => t.eulerAngles, v => t.rotation = Quaternion.Euler(v), endValue, duration);
				case RotateMode.WorldAxisAdd:
				case RotateMode.LocalAxisAdd:
					// Rotation added to the one at the start, about world or local axes.
					Quaternion from = Quaternion.identity;
					return Make(t, () => Vector3.zero, v => t.rotation = mode == RotateMode.LocalAxisAdd ? from * Quaternion.Euler(v) : Quaternion.Euler(v) * from,
						endValue, duration, () => from = t.rotation);
				default: return Make(t, () => t.rotation, v => t.rotation = v, Quaternion.Euler(endValue), duration);
			}
		}

		// A linear path from the current position through the waypoints, at constant speed.
		public static Tweener DOPath(this Transform t, Vector3[] path, float duration, PathType pathType = PathType.Linear, PathMode pathMode = PathMode.Full3D, int resolution = 10, Color? gizmoColor = null)
		{
			// pathType, pathMode, resolution and gizmoColor are not read, so every path runs in
			// straight segments. DOTween curves CatmullRom and CubicBezier paths.
			var points = new List<Vector3>();
			var lengths = new List<float>();
			return Make(t, () => 0f, u =>
			{
				float d = u * lengths[lengths.Count - 1];
				int i = 1;
				while (i < points.Count - 1 && lengths[i] < d) i++;
				float seg = lengths[i] - lengths[i - 1];
				t.position = seg > 0f ? Vector3.LerpUnclamped(points[i - 1], points[i], (d - lengths[i - 1]) / seg) : points[i];
			}, 1f, duration, () =>
			{
				points.Clear(); lengths.Clear();
				points.Add(t.position);
				points.AddRange(path);
				if (points.Count == 1) points.Add(t.position);
				lengths.Add(0f);
				for (int i = 1; i < points.Count; i++) lengths.Add(lengths[i - 1] + Vector3.Distance(points[i - 1], points[i]));
			});
		}

		// Punch and shake: oscillations that fade out and end where they started.
		internal static Tweener Oscillate(object target, DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 strength, float duration, int vibrato, bool fadeOut, bool shake)
		{
			Vector3 from = Vector3.zero;
			float cycles = Mathf.Max(1, vibrato) * (shake ? Mathf.Max(duration, 0.1f) : 1f);
			return Make(target, () => 0f, u =>
			{
				if (u >= 1f) { setter(from); return; }
				float a = u * Mathf.PI * cycles, f = fadeOut || !shake ? 1f - u : 1f;
				Vector3 o = shake ? new Vector3(Mathf.Sin(a), Mathf.Sin(a * 1.3f + 1f), Mathf.Sin(a * 0.7f + 2f)) : Vector3.one * Mathf.Sin(a);
				setter(from + Vector3.Scale(strength, o) * f);
			}, 1f, duration, () => from = getter()).SetEase(Ease.Linear);
		}
		/// <summary>
		/// elasticity is not read in this stub. In DOTween it sets how far the punch swings back
		/// past the starting value.
		/// </summary>
		public static Tweener DOPunchScale(this Transform t, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f) { return Oscillate(t, () => t.localScale, v => t.localScale = v, punch, duration, vibrato, true, false); }
		public static Tweener DOPunchPosition(this Transform t, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f, bool snapping = false) { return Oscillate(t, () => t.localPosition, v => t.localPosition = v, punch, duration, vibrato, true, false); }
		/// <summary>
		/// randomness is not read here or in DOShakeAnchorPos, so the shake follows fixed sine
		/// waves on each axis. DOTween picks random directions within that angle.
		/// </summary>
		public static Tweener DOShakeRotation(this Transform t, float duration, Vector3 strength, int vibrato = 10, float randomness = 90f, bool fadeOut = true)
		{
			return Oscillate(t, () => t.localEulerAngles, v => t.localRotation = Quaternion.Euler(v), strength, duration, vibrato, fadeOut, true);
		}

		public static int DOKill(this Component target, bool complete = false) { return DOTween.Kill(target, complete); }

		// DOTweenModuleUI
		public static Tweener DOAnchorPos(this RectTransform t, Vector2 endValue, float duration, bool snapping = false) { return Make(t, () => t.anchoredPosition, v => t.anchoredPosition = v, endValue, duration); }
		public static Tweener DOAnchorPosX(this RectTransform t, float endValue, float duration, bool snapping = false) { return Make(t, () => t.anchoredPosition.x, v => t.anchoredPosition = new Vector2(v, t.anchoredPosition.y), endValue, duration); }
		public static Tweener DOAnchorPosY(this RectTransform t, float endValue, float duration, bool snapping = false) { return Make(t, () => t.anchoredPosition.y, v => t.anchoredPosition = new Vector2(t.anchoredPosition.x, v), endValue, duration); }
		public static Tweener DOShakeAnchorPos(this RectTransform t, float duration, Vector2 strength, int vibrato = 10, float randomness = 90f, bool snapping = false, bool fadeOut = true)
		{
			return Oscillate(t, () => t.anchoredPosition, v => t.anchoredPosition = v, strength, duration, vibrato, fadeOut, true);
		}
		public static Tweener DOFade(this Graphic g, float endValue, float duration) { return Make(g, () => g.color.a, v => { Color c = g.color; c.a = v; g.color = c; }, endValue, duration); }
		public static Tweener DOColor(this Graphic g, Color endValue, float duration) { return Make(g, () => g.color, v => g.color = v, endValue, duration); }
		public static Tweener DOFillAmount(this Image image, float endValue, float duration) { return Make(image, () => image.fillAmount, v => image.fillAmount = v, Mathf.Clamp01(endValue), duration); }
		public static Tweener DOFade(this CanvasGroup g, float endValue, float duration) { return Make(g, () => g.alpha, v => g.alpha = v, endValue, duration); }
	}
}
