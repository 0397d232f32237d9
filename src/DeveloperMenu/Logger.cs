using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace DeveloperMenu
{
	/// <summary>
	/// Собирает лог приложения from the first use of Instance on; only the latest MaxCount entries
	/// are kept.
	/// </summary>
	public class Logger
	{
		const int MaxCount = 2000;

		static Logger s_Instance;
		public static Logger Instance => s_Instance ?? (s_Instance = new Logger());

		public List<Log> LogList { get; } = new List<Log>();

		Logger()
		{
			Application.logMessageReceived += (condition, stackTrace, type) =>
			{
				LogList.Add(new Log { Type = type, Message = condition, StackTrace = stackTrace });
				if (LogList.Count > MaxCount)
					LogList.RemoveAt(0);
			};
		}

		public IEnumerable<Log> GetLogByType(params LogType[] types)
		{
			return LogList.Where(x => types.Contains(x.Type));
		}
	}
}
