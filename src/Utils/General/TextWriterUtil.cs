/*
 * Wraps the text before lastIndex in color tags. Each '[' becomes a color opening tag and each ']'
 * becomes '</color>'. A different color tag is inserted at lastIndex, and a closing tag is
 * appended at the end. A null input is returned as is, and an out-of-range lastIndex means the
 * whole string.
 */
using System;
using System.Text;
namespace Utils.General
{
	/// <summary>
	/// Text writer util.
	/// </summary>
	public static class TextWriterUtil 
	{
		/// <summary>
		/// Do colorizing for character color tags
		/// </summary>
		public static string Colorize(string input, int lastIndex = -1)
		{
			if(input == null)
				return input;

			if(lastIndex < 0 || lastIndex > input.Length)
				lastIndex = input.Length;

			var sb = new StringBuilder(input);

			int count = CountSubstrings(input, "[", lastIndex);
			sb.Insert(lastIndex, "<#0000>");
			sb.Replace("[", "<#282F>", 0, lastIndex);
			// The ']' range is widened by 6 characters per replaced '[', e.g. 'a[b]c' with
			// lastIndex 5 gives 'a<#282F>b</color>c<#0000></color>'.
			sb.Replace("]", "</color>", 0, lastIndex + (("<#282F>").Length - ("[").Length) * count);
			sb.Append("</color>");
			return sb.ToString();
		}

		static int CountSubstrings(string text, string pattern, int lastIndex)
		{
			int count = 0, i = 0, i_current;
			while ((i_current = text.IndexOf(pattern, i)) != -1)
			{
				// A match that starts exactly at lastIndex is still counted.
				if(i_current > lastIndex)
					break;
				i = i_current + pattern.Length;
				++count;
			}
			return count;
		}
	}
}
