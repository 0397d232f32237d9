// Stand-in for UnityEngine.AnimationClip, Motion and RuntimeAnimatorController: named clips with a
// finite length (1 s unless set); a controller is just its list of clips.
namespace UnityEngine
{
	public class Motion : Object
	{
	}

	public class AnimationClip : Motion
	{
		public float length = 1f;
		public bool isLooping;
		public float frameRate = 60f;
	}

	public class RuntimeAnimatorController : Object
	{
		AnimationClip[] m_Clips = new AnimationClip[0];
		public AnimationClip[] animationClips { get { return m_Clips; } set { m_Clips = value ?? new AnimationClip[0]; } }
	}
}
