// Stand-in for DOTween's enums, delegates and option types (DG.Tweening, DG.Tweening.Core,
// DG.Tweening.Plugins.Options); Ease keeps DOTween's order, so serialized numbers match.
namespace DG.Tweening
{
	public delegate void TweenCallback();
	public delegate void TweenCallback<in T>(T value);

	public enum Ease
	{
		Unset, Linear, InSine, OutSine, InOutSine, InQuad, OutQuad, InOutQuad, InCubic, OutCubic, InOutCubic,
		InQuart, OutQuart, InOutQuart, InQuint, OutQuint, InOutQuint, InExpo, OutExpo, InOutExpo,
		InCirc, OutCirc, InOutCirc, InElastic, OutElastic, InOutElastic, InBack, OutBack, InOutBack,
		InBounce, OutBounce, InOutBounce, Flash, InFlash, OutFlash, InOutFlash, INTERNAL_Zero, INTERNAL_Custom
	}
	public enum LoopType { Restart, Yoyo, Incremental }
	public enum PathType { Linear, CatmullRom, CubicBezier }
	public enum PathMode { Ignore, Full3D, TopDown2D, Sidescroller2D }
	public enum RotateMode { Fast, FastBeyond360, WorldAxisAdd, LocalAxisAdd }
	public enum UpdateType { Normal, Late, Fixed, Manual }
	public enum LogBehaviour { Default, Verbose, ErrorsOnly }
}

namespace DG.Tweening.Core
{
	public delegate T DOGetter<out T>();
	public delegate void DOSetter<in T>(T pNewValue);
}

namespace DG.Tweening.Plugins.Options
{
	/// <summary>
	/// Only snapping here; DOTween's VectorOptions also carries an axis constraint.
	/// </summary>
	public struct VectorOptions { public bool snapping; }
}
