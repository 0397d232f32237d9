// Stand-in for Fabric Crashlytics (Fabric.Crashlytics): keys and logs are dropped; a recorded
// exception is only logged.
using UnityEngine;

namespace Fabric.Crashlytics
{
	public class Crashlytics
	{
		public static void SetUserIdentifier(string identifier) { }
		public static void SetKeyValue(string key, string value) { }
		public static void Log(string message) { }
		public static void RecordCustomException(string name, string reason, string stackTraceString) { Debug.Log("[Crashlytics] " + name + ": " + reason); }
	}
}
