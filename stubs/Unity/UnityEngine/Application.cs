// Stand-in for UnityEngine.Application and its enums; paths and platform are settable by the Player and tests.
using System;
using System.IO;
using UnityEngine.StandIn;

namespace UnityEngine
{
	/// <summary>
	/// Settable here. In Unity it is read-only and reports the platform the build actually runs on.
	/// </summary>
	public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17 }
	public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }
	public enum ThreadPriority { Low = 0, BelowNormal = 1, Normal = 2, High = 4 }
	public enum SystemLanguage { Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian, Faroese, Finnish, French, German, Greek, Hebrew, Hungarian, Icelandic, Indonesian, Italian, Japanese, Korean, Latvian, Lithuanian, Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian, Spanish, Swedish, Thai, Turkish, Ukrainian, Vietnamese, ChineseSimplified, ChineseTraditional, Unknown }

	public static class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);
		public static event LogCallback logMessageReceived;
		public static event Action quitting;
		internal static void Raise(string msg, string stack, LogType type)
		{
			logMessageReceived?.Invoke(msg, stack, type);
		}

		static string s_Persistent;
		/// <summary>Settable: the Player and tests choose the folder (created on first use).</summary>
		public static string persistentDataPath
		{
			// The default here is a per-process folder under the system temp path, unlike Unity,
			// which uses a fixed per-application folder chosen by the platform.
			get { s_Persistent ??= Path.Combine(Path.GetTempPath(), "unity-standin", Environment.ProcessId.ToString()); Directory.CreateDirectory(s_Persistent); return s_Persistent; }
			set { s_Persistent = value; PlayerPrefs.s_Data = null; }
		}
		public static string temporaryCachePath { get { var p = Path.Combine(persistentDataPath, "cache"); Directory.CreateDirectory(p); return p; } }
		public static string dataPath { get; set; } = AppContext.BaseDirectory;
		public static RuntimePlatform platform { get; set; } = RuntimePlatform.Android;
		/// <summary>
		/// This is always false here, unlike Unity, where it is true when running inside the
		/// editor.
		/// </summary>
		public static bool isEditor => false;
		public static bool isPlaying => true;
		public static bool isBatchMode { get; set; }
		public static string version { get; set; } = "1.0.0";
		public static int targetFrameRate { get; set; } = -1;
		public static ThreadPriority backgroundLoadingPriority { get; set; } = ThreadPriority.BelowNormal;
		public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;
		public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;

		/// <summary>Sends OnApplicationQuit, saves PlayerPrefs and sets Engine.QuitRequested (the Player stops).</summary>
		public static void Quit() => Quit(0);
		public static void Quit(int exitCode)
		{
			Debug.Write(LogType.Log, $"Application.Quit({exitCode})");
			quitting?.Invoke();
			Engine.ExitCode = exitCode;
			Engine.OnQuit();
		}
		/// <summary>
		/// This only logs the URL. Unity opens it in the browser or an external app.
		/// </summary>
		public static void OpenURL(string url) => Debug.Write(LogType.Log, "Application.OpenURL: " + url);
	}
}
