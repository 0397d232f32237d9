namespace UI
{
	public static class ArrayExtensions
	{
		/// <summary>
		/// Случайный элемент массива (UnityEngine.Random); пустой массив даёт default.
		/// </summary>
		public static T GetRandom<T>(this T[] array)
		{
			return array.Length == 0 ? default(T) : array[UnityEngine.Random.Range(0, array.Length)];
		}
	}
}
