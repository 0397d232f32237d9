// Stand-in for UnityEngine.Screen, SystemInfo and their enums: a 1080x1920 portrait phone.
namespace UnityEngine
{
	public enum ScreenOrientation { Unknown = 0, Portrait = 1, PortraitUpsideDown = 2, LandscapeLeft = 3, LandscapeRight = 4, AutoRotation = 5 }
	public enum DeviceOrientation { Unknown, Portrait, PortraitUpsideDown, LandscapeLeft, LandscapeRight, FaceUp, FaceDown }
	public enum DeviceType { Unknown, Handheld, Console, Desktop }
	public enum OperatingSystemFamily { Other, MacOSX, Windows, Linux }

	public static class Screen
	{
		/// <summary>
		/// Width and height can be set here, though they are read-only in Unity; safeArea follows
		/// them and always covers the whole screen, with no notch or inset.
		/// </summary>
		public static int width { get; set; } = 1080;
		public static int height { get; set; } = 1920;
		public static float dpi { get; set; } = 440;
		public static ScreenOrientation orientation { get; set; } = ScreenOrientation.Portrait;
		public static Rect safeArea => new Rect(0, 0, width, height);
		public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
	}

	public static class SleepTimeout { public const int NeverSleep = -1, SystemSetting = -2; }

	public static class SystemInfo
	{
		public static string deviceModel { get; set; } = "StandIn Phone";
		public static string deviceName { get; set; } = "standin";
		public static DeviceType deviceType { get; set; } = DeviceType.Handheld;
		public static string deviceUniqueIdentifier { get; set; } = "standin-device-0001";
		public static string operatingSystem { get; set; } = "Android OS 10 / API-29";
		public static OperatingSystemFamily operatingSystemFamily { get; set; } = OperatingSystemFamily.Other;
	}
}
