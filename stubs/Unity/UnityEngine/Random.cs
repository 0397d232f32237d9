// Stand-in for UnityEngine.Random: deterministic (xorshift128 as Unity), seeded by InitState.
using System;

namespace UnityEngine
{
	public static class Random
	{
		[Serializable]
		public struct State { [SerializeField] internal uint s0, s1, s2, s3; }
		/// <summary>
		/// The generator starts from seed 0, so every run gives the same sequence; Unity seeds
		/// randomly at startup unless InitState is called.
		/// </summary>
		static State st = Seed(0);
		static State Seed(int seed)
		{
			uint s = (uint)seed; var r = new State();
			r.s0 = s; r.s1 = s = 1812433253u * s + 1; r.s2 = s = 1812433253u * s + 1; r.s3 = 1812433253u * s + 1;
			return r;
		}
		public static void InitState(int seed) => st = Seed(seed);
		public static State state { get => st; set => st = value; }
		static uint Next()
		{
			uint t = st.s0 ^ (st.s0 << 11);
			st.s0 = st.s1; st.s1 = st.s2; st.s2 = st.s3;
			return st.s3 = st.s3 ^ (st.s3 >> 19) ^ t ^ (t >> 8);
		}
		public static float value => (Next() & 0x7FFFFF) / 8388607f;
		public static float Range(float min, float max) => min + (max - min) * value;
		public static int Range(int min, int max) => min < max ? min + (int)(Next() % (uint)(max - min)) : min > max ? min - (int)(Next() % (uint)(min - max)) : min;
		public static Vector2 insideUnitCircle { get { float a = value * 2 * Mathf.PI, r = Mathf.Sqrt(value); return new Vector2(Mathf.Cos(a) * r, Mathf.Sin(a) * r); } }
	}
}
