// Stand-in for spine-unity (namespace Spine.Unity): SkeletonDataAsset, AnimationReferenceAsset,
// SkeletonRenderer, SkeletonAnimation and SkeletonMecanim. SkeletonAnimation advances its
// AnimationState each frame by Time.deltaTime times timeScale while active and enabled.
using UnityEngine;

namespace Spine.Unity
{
	public class SkeletonDataAsset : ScriptableObject
	{
	}

	public class AnimationReferenceAsset : ScriptableObject
	{
		public SkeletonDataAsset skeletonDataAsset;
		Spine.Animation m_Animation;
		public Spine.Animation Animation { get { return m_Animation ?? (m_Animation = new Spine.Animation(name, 1f)); } }
		public static implicit operator Spine.Animation(AnimationReferenceAsset asset) { return asset.Animation; }
	}

	public class SkeletonRenderer : MonoBehaviour
	{
		public SkeletonDataAsset skeletonDataAsset;
		public string initialSkinName;
		public Skeleton skeleton = new Skeleton();
		public Skeleton Skeleton { get { return skeleton; } }
	}

	public class SkeletonAnimation : SkeletonRenderer
	{
		public float timeScale = 1f;
		public bool loop;
		AnimationState m_State;
		SkeletonAnimation m_Self;

		public AnimationState AnimationState
		{
			get
			{
				if (!ReferenceEquals(m_Self, this))
				{
					m_Self = this;
					m_State = new AnimationState();
					FrameHook.Add(this, () => { if (isActiveAndEnabled) m_State.Update(Time.deltaTime * timeScale); });
				}
				return m_State;
			}
		}

		public string AnimationName
		{
			get { var e = AnimationState.GetCurrent(0); return e == null ? null : e.Animation.Name; }
			set { if (!string.IsNullOrEmpty(value)) AnimationState.SetAnimation(0, value, loop); else AnimationState.ClearTrack(0); }
		}
	}

	public class SkeletonMecanim : SkeletonRenderer
	{
		public void Update() { }
		public void LateUpdate() { }
	}
}
