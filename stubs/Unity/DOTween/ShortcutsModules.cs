// Stand-in for DOTween's sprite and audio modules (DG.Tweening.DOTweenModuleSprite,
// DOTweenModuleAudio): SpriteRenderer and AudioSource come from the Modules stand-in.
using UnityEngine;

namespace DG.Tweening
{
	public static class DOTweenModuleSprite
	{
		public static Tweener DOFade(this SpriteRenderer r, float endValue, float duration) { return ShortcutExtensions.Make(r, () => r.color.a, v => { Color c = r.color; c.a = v; r.color = c; }, endValue, duration); }
	}

	public static class DOTweenModuleAudio
	{
		public static Tweener DOFade(this AudioSource s, float endValue, float duration) { return ShortcutExtensions.Make(s, () => s.volume, v => s.volume = v, Mathf.Clamp01(endValue), duration); }
	}
}
