// Stand-in for spine-unity (namespace Spine.Unity): AnimationReferenceAsset, SkeletonRenderer,
// SkeletonAnimation and SkeletonMecanim. SkeletonAnimation advances its AnimationState each frame
// by Time.deltaTime times timeScale while active and enabled.
using UnityEngine;

namespace Spine.Unity
{
	public class AnimationReferenceAsset : ScriptableObject
	{
	}

	public class SkeletonRenderer : MonoBehaviour
	{
		public Skeleton skeleton = new Skeleton();
		public Skeleton Skeleton { get { return skeleton; } }
	}

	public class SkeletonAnimation : SkeletonRenderer
	{
		public float timeScale = 1f;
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
	}

	public class SkeletonMecanim : SkeletonRenderer
	{
		public void Update() { }
		public void LateUpdate() { }
	}
}
