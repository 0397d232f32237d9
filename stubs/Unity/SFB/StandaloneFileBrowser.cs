// Stand-in for SFB.StandaloneFileBrowser (Standalone File Browser): no dialog can open here, so the
// chosen paths come from NextPaths (queued by the Player or a test), else the environment variable
// SFB_PATH (paths separated by the system's path separator); nothing chosen gives an empty array.
using System;
using System.Collections.Generic;
using System.IO;

namespace SFB
{
	public static class StandaloneFileBrowser
	{
		/// <summary>Each dialog takes the next entry (one or more paths).</summary>
		public static readonly Queue<string[]> NextPaths = new Queue<string[]>();

		static string[] Next()
		{
			if (NextPaths.Count > 0) return NextPaths.Dequeue() ?? new string[0];
			var env = Environment.GetEnvironmentVariable("SFB_PATH");
			return string.IsNullOrEmpty(env) ? new string[0] : env.Split(new[] { Path.PathSeparator }, StringSplitOptions.RemoveEmptyEntries);
		}

		public static string[] OpenFilePanel(string title, string directory, string extension, bool multiselect)
		{
			var paths = Next();
			return multiselect || paths.Length <= 1 ? paths : new[] { paths[0] };
		}

		/// <summary>The last path of the next entry (so SFB_PATH=IN:OUT opens IN and saves to OUT); none gives "" (cancel).</summary>
		public static string SaveFilePanel(string title, string directory, string defaultName, string extension)
		{
			var paths = Next();
			return paths.Length > 0 ? paths[paths.Length - 1] : string.Empty;
		}
	}
}
