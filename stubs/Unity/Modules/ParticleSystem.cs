// Stand-in for UnityEngine.ParticleSystem (with MainModule, EmissionModule, MinMaxCurve,
// MinMaxGradient): no particles are drawn; a played system is alive for
// its duration (1 s unless set), then stops by itself, so waits on IsAlive end.
using System;

namespace UnityEngine
{
	public class ParticleSystem : Component
	{
		public struct MinMaxCurve
		{
			public float constant;
			public MinMaxCurve(float constant) { this.constant = constant; }
			public static implicit operator MinMaxCurve(float constant) { return new MinMaxCurve(constant); }
		}

		public struct MinMaxGradient
		{
			public Color color;
			public MinMaxGradient(Color color) { this.color = color; }
			public static implicit operator MinMaxGradient(Color color) { return new MinMaxGradient(color); }
		}

		public struct MainModule
		{
			readonly ParticleSystem m_PS;
			internal MainModule(ParticleSystem ps) { m_PS = ps; }
			public float duration { get { return m_PS.m_Duration; } set { m_PS.m_Duration = value; } }
			public bool loop { get { return m_PS.m_Loop; } set { m_PS.m_Loop = value; } }
			public MinMaxGradient startColor { get { return m_PS.m_StartColor; } set { m_PS.m_StartColor = value; } }
			public MinMaxCurve startRotation { get { return m_PS.m_StartRotation; } set { m_PS.m_StartRotation = value; } }
		}

		public struct EmissionModule
		{
			readonly ParticleSystem m_PS;
			internal EmissionModule(ParticleSystem ps) { m_PS = ps; }
			public bool enabled { get { return m_PS.m_EmissionEnabled; } set { m_PS.m_EmissionEnabled = value; } }
			public MinMaxCurve rateOverTime { get { return m_PS.m_RateOverTime; } set { m_PS.m_RateOverTime = value; } }
		}

		[SerializeField] float m_Duration = 1f;
		[SerializeField] bool m_Loop, m_EmissionEnabled = true;
		bool m_Playing;
		MinMaxGradient m_StartColor = new MinMaxGradient(Color.white);
		MinMaxCurve m_StartRotation, m_RateOverTime = 10f;
		float m_Time;

		public MainModule main { get { return new MainModule(this); } }
		public EmissionModule emission { get { return new EmissionModule(this); } }
		public bool isPlaying { get { return m_Playing; } }

		void Each(bool withChildren, Action<ParticleSystem> a)
		{
			if (!withChildren) { a(this); return; }
			foreach (var ps in GetComponentsInChildren<ParticleSystem>(true)) a(ps);
		}

		public void Play(bool withChildren = true)
		{
			Each(withChildren, ps =>
			{
				// The time is reset whenever the system is not playing, so Play after Pause starts
				// again from zero, where Unity resumes from the paused time.
				if (!ps.m_Playing) ps.m_Time = 0f;
				ps.m_Playing = true;
				FrameHook.Add(ps, ps.Tick);
			});
		}

		public void Stop(bool withChildren = true) { Each(withChildren, ps => ps.m_Playing = false); }
		public void Pause(bool withChildren = true) { Each(withChildren, ps => ps.m_Playing = false); }
		/// <summary>
		/// Does nothing here, unlike Unity, which removes all live particles.
		/// </summary>
		public void Clear(bool withChildren = true) { }

		/// <summary>Jumps to time t and holds there (paused), as Unity's Simulate does.</summary>
		public void Simulate(float t, bool withChildren = true, bool restart = true, bool fixedTimeStep = true)
		{
			Each(withChildren, ps => { ps.m_Time = restart ? t : ps.m_Time + t; ps.m_Playing = false; });
		}

		public bool IsAlive() { return IsAlive(true); }

		public bool IsAlive(bool withChildren)
		{
			bool alive = false;
			Each(withChildren, ps => alive |= ps.m_Playing);
			return alive;
		}

		void Tick()
		{
			if (!m_Playing || !gameObject.activeInHierarchy) return;
			m_Time += Time.deltaTime;
			// Stops once the duration is reached even when loop is set, where Unity starts a
			// looping system over.
			if (m_Time >= m_Duration) m_Playing = false;
		}
	}
}
