using UnityEngine;

namespace DeveloperMenu
{
	/// <summary>
	/// Одна запись лога приложения.
	/// </summary>
	public class Log
	{
		public LogType Type;
		public string Message;
		public string StackTrace;
	}
}
