public static class StringExtensions
{
	/// <summary>
	/// Cuts the text to at most maxLength characters; null stays null.
	/// </summary>
	public static string Truncate(this string text, int maxLength)
	{
		return text == null || text.Length <= maxLength ? text : text.Substring(0, maxLength);
	}
}
