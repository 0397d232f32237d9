// Stand-in for UnityEngine.AudioSource: silent; a played clip counts as playing for
// its length, then stops.
namespace UnityEngine
{
	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public float volume = 1f;
		float m_Time;
		bool m_Playing;

		public float time { get { return m_Time; } set { m_Time = value; } }
		public bool isPlaying { get { return m_Playing; } }

		public void Play()
		{
			if (clip == null) return;
			m_Playing = true;
			FrameHook.Add(this, Tick);
		}

		/// <summary>
		/// Does nothing here, unlike Unity, which plays the given clip once.
		/// </summary>
		public void PlayOneShot(AudioClip clip, float volumeScale = 1f) { }
		public void Stop() { m_Playing = false; m_Time = 0f; }

		void Tick()
		{
			if (!m_Playing || !isActiveAndEnabled) return;
			m_Time += Time.deltaTime;
			float length = clip != null && clip.length > 0f ? clip.length : 1f;
			if (m_Time >= length) Stop();
		}
	}
}
