// Stand-in for UnityEngine.AnimatorStateInfo and AnimatorClipInfo: a snapshot of an Animator layer.
namespace UnityEngine
{
	public struct AnimatorStateInfo
	{
		readonly string m_Name;
		public readonly float length;
		public readonly float normalizedTime;
		public readonly bool loop;
		public readonly float speed;

		internal AnimatorStateInfo(string name, float length, float normalizedTime, bool loop, float speed)
		{
			m_Name = name ?? ""; this.length = length; this.normalizedTime = normalizedTime; this.loop = loop; this.speed = speed;
		}

		/// <summary>True for the state's name, also given as "Layer.State".</summary>
		public bool IsName(string name)
		{
			return name == m_Name || (name != null && name.EndsWith("." + m_Name));
		}
	}

	public struct AnimatorClipInfo
	{
		readonly AnimationClip m_Clip;
		internal AnimatorClipInfo(AnimationClip clip) { m_Clip = clip; }
		public AnimationClip clip { get { return m_Clip; } }
	}
}
