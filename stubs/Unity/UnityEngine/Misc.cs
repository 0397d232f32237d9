// Stand-in for UnityEngine.Gizmos, UnityEngine.Profiling.Profiler, UnityEngine.Assertions.Assert and JetBrains.Annotations: no-ops and checks.
using System;

namespace UnityEngine
{
	public static class Gizmos
	{
		public static Color color { get; set; } = Color.white;
		/// <summary>
		/// These drawing calls have empty bodies and draw nothing, unlike Unity, which draws them
		/// in the Scene view.
		/// </summary>
		public static void DrawLine(Vector3 from, Vector3 to) { }
		public static void DrawWireCube(Vector3 center, Vector3 size) { }
		public static void DrawWireSphere(Vector3 center, float radius) { }
		public static void DrawIcon(Vector3 center, string name, bool allowScaling = true) { }
	}
}

namespace UnityEngine.Profiling
{
	public static class Profiler
	{
		public static bool enabled { get; set; }
		public static bool enableBinaryLog { get; set; }
		public static string logFile { get; set; } = "";
	}
}

namespace UnityEngine.Assertions
{
	public class AssertionException : Exception { public AssertionException(string message, string userMessage) : base(message + " " + userMessage) { } }
	public static class Assert
	{
		public static void IsTrue(bool condition, string message = null) { if (!condition) throw new AssertionException("Value was False", message); }
		public static void IsFalse(bool condition, string message = null) { if (condition) throw new AssertionException("Value was True", message); }
		public static void IsNotNull(object value, string message = null) { if (value == null || value is Object o && !o) throw new AssertionException("Value was Null", message); }
		public static void IsNull(object value, string message = null) { if (!(value == null || value is Object o && !o)) throw new AssertionException("Value was not Null", message); }
		public static void AreEqual<T>(T expected, T actual, string message = null) { if (!Equals(expected, actual)) throw new AssertionException($"Values are not equal. Expected: {expected} == {actual}", message); }
	}
}

namespace JetBrains.Annotations
{
	[AttributeUsage(AttributeTargets.All)] public sealed class UsedImplicitlyAttribute : Attribute { }
	[AttributeUsage(AttributeTargets.All)] public sealed class NotNullAttribute : Attribute { }
	[AttributeUsage(AttributeTargets.All)] public sealed class CanBeNullAttribute : Attribute { }
}
