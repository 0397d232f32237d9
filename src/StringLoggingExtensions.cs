namespace StringLoggingExtensions
{
	/// <summary>
	/// Цветные строки для консоли Unity (rich text)
	/// </summary>
	public static class StringLoggingExtensions
	{
		public static string Red(this string text)
		{
			return "<color=red>" + text + "</color>";
		}
	}
}
