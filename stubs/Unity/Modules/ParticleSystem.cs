// Stand-in for UnityEngine.ParticleSystem (with MainModule, EmissionModule, MinMaxCurve,
// MinMaxGradient) and ParticleSystemRenderer: no particles are drawn; a played system is alive for
// its duration (1 s unless set), then stops by itself, so waits on IsAlive end.
using System;

namespace UnityEngine
{
	public class ParticleSystem : Component
	{
		public enum ParticleSystemCurveMode { Constant, Curve, TwoCurves, TwoConstants }

		public struct MinMaxCurve
		{
			public ParticleSystemCurveMode mode;
			public float constantMin, constantMax, curveMultiplier;
			public MinMaxCurve(float constant) : this() { constantMin = constantMax = constant; }
			public MinMaxCurve(float min, float max) : this() { mode = ParticleSystemCurveMode.TwoConstants; constantMin = min; constantMax = max; }
			public float constant { get { return constantMax; } set { constantMin = constantMax = value; } }
			public static implicit operator MinMaxCurve(float constant) { return new MinMaxCurve(constant); }
		}

		public struct MinMaxGradient
		{
			public Color colorMin, colorMax;
			public MinMaxGradient(Color color) : this() { colorMin = colorMax = color; }
			public Color color { get { return colorMax; } set { colorMin = colorMax = value; } }
			public static implicit operator MinMaxGradient(Color color) { return new MinMaxGradient(color); }
		}

		public struct MainModule
		{
			readonly ParticleSystem m_PS;
			internal MainModule(ParticleSystem ps) { m_PS = ps; }
			public float duration { get { return m_PS.m_Duration; } set { m_PS.m_Duration = value; } }
			public bool loop { get { return m_PS.m_Loop; } set { m_PS.m_Loop = value; } }
			public float simulationSpeed { get { return m_PS.m_SimulationSpeed; } set { m_PS.m_SimulationSpeed = value; } }
			public MinMaxGradient startColor { get { return m_PS.m_StartColor; } set { m_PS.m_StartColor = value; } }
			public MinMaxCurve startSize { get { return m_PS.m_StartSize; } set { m_PS.m_StartSize = value; } }
			public MinMaxCurve startRotation { get { return m_PS.m_StartRotation; } set { m_PS.m_StartRotation = value; } }
			public MinMaxCurve startLifetime { get { return m_PS.m_StartLifetime; } set { m_PS.m_StartLifetime = value; } }
		}

		public struct EmissionModule
		{
			readonly ParticleSystem m_PS;
			internal EmissionModule(ParticleSystem ps) { m_PS = ps; }
			public bool enabled { get { return m_PS.m_EmissionEnabled; } set { m_PS.m_EmissionEnabled = value; } }
			public MinMaxCurve rateOverTime { get { return m_PS.m_RateOverTime; } set { m_PS.m_RateOverTime = value; } }
		}

		[SerializeField] float m_Duration = 1f, m_SimulationSpeed = 1f;
		[SerializeField] bool m_Loop, m_EmissionEnabled = true;
		bool m_Playing;
		MinMaxGradient m_StartColor = new MinMaxGradient(Color.white);
		MinMaxCurve m_StartSize = 1f, m_StartRotation, m_StartLifetime = 1f, m_RateOverTime = 10f;
		float m_Time;

		public MainModule main { get { return new MainModule(this); } }
		public EmissionModule emission { get { return new EmissionModule(this); } }
		public bool isPlaying { get { return m_Playing; } }
		public bool isStopped { get { return !m_Playing; } }
		public float time { get { return m_Time; } set { m_Time = value; } }
		public int particleCount { get { return m_Playing && m_EmissionEnabled ? 1 : 0; } }

		void Each(bool withChildren, Action<ParticleSystem> a)
		{
			if (!withChildren) { a(this); return; }
			foreach (var ps in GetComponentsInChildren<ParticleSystem>(true)) a(ps);
		}

		public void Play(bool withChildren = true)
		{
			Each(withChildren, ps =>
			{
				if (!ps.m_Playing) ps.m_Time = 0f;
				ps.m_Playing = true;
				FrameHook.Add(ps, ps.Tick);
			});
		}

		public void Stop(bool withChildren = true) { Each(withChildren, ps => ps.m_Playing = false); }
		public void Pause(bool withChildren = true) { Each(withChildren, ps => ps.m_Playing = false); }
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
			m_Time += Time.deltaTime * m_SimulationSpeed;
			if (m_Time >= m_Duration) m_Playing = false;
		}
	}

	public class ParticleSystemRenderer : Renderer
	{
	}
}
