/// <summary>
/// Cast lives on BoardObject, not object: an object extension in the global namespace would hide
/// Linq's Enumerable.Cast for every file here.
/// </summary>
public static class BoardObjectExtensions
{
	public static T Cast<T>(this BoardObject source) where T : BoardObject
	{
		return (T)source;
	}
}
