using DG.Tweening;
using TMPro;
using UnityEngine;

public static class TweenExtensions
{
	/// <summary>
	/// Moves along a quadratic Bezier to endValue. The control point sits at the middle of the path,
	/// pushed sideways by curve * half the distance; left picks the side.
	/// </summary>
	public static Tweener DOMoveBizierVertical(this Transform target, Vector3 endValue, float duration, bool left, float curve)
	{
		Vector3 start = target.position;
		Vector3 path = endValue - start;
		Vector3 side = new Vector3(-path.y, path.x, 0f).normalized * (left ? 1f : -1f);
		Vector3 control = start + path * 0.5f + side * (curve * path.magnitude * 0.5f);
		return DOVirtual.Float(0f, 1f, duration, t =>
		{
			if (target == null)
			{
				return;
			}
			float u = 1f - t;
			target.position = u * u * start + 2f * u * t * control + t * t * endValue;
		});
	}

	/// <summary>
	/// Counts the coins shown in the text from one amount to another.
	/// </summary>
	public static Tweener DOTextCoinCount(this TextMeshProUGUI text, int from, int to, float duration)
	{
		return DOVirtual.Float(from, to, duration, v => text.text = FormatUtil.GetLocalizedCoinAmount(Mathf.RoundToInt(v)));
	}
}
