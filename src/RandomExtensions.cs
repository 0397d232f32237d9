namespace RandomExtensions
{
	/// <summary>
	/// Range как у UnityEngine.Random, но от своего System.Random (повторяемые доски по seed).
	/// </summary>
	public static class RandomExtensions
	{
		/// <summary>
		/// Max is exclusive, as in UnityEngine.Random.Range(int, int).
		/// </summary>
		public static int Range(this System.Random random, int min, int max)
		{
			return max <= min ? min : random.Next(min, max);
		}

		public static float Range(this System.Random random, float min, float max)
		{
			return min + (float)random.NextDouble() * (max - min);
		}
	}
}
