// Stand-in for UnityEngine.PlayerPrefs: kept in PlayerPrefs.json under Application.persistentDataPath.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		internal static Dictionary<string, object> s_Data;
		static PlayerPrefs() => System.AppDomain.CurrentDomain.ProcessExit += (_, __) => { try { Save(); } catch (IOException) { } };
		static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

		static Dictionary<string, object> Data
		{
			get
			{
				if (s_Data != null) return s_Data;
				s_Data = new Dictionary<string, object>();
				if (File.Exists(FilePath))
					foreach (var sec in JsonDocument.Parse(File.ReadAllText(FilePath)).RootElement.EnumerateObject())
						foreach (var p in sec.Value.EnumerateObject())
							s_Data[p.Name] = sec.Name == "int" ? p.Value.GetInt32() : sec.Name == "float" ? p.Value.GetSingle() : (object)p.Value.GetString();
				return s_Data;
			}
		}

		public static void SetInt(string key, int value) => Data[key] = value;
		public static void SetFloat(string key, float value) => Data[key] = value;
		public static void SetString(string key, string value) => Data[key] = value ?? "";
		public static int GetInt(string key, int defaultValue = 0) => Data.TryGetValue(key, out var v) && v is int i ? i : defaultValue;
		public static float GetFloat(string key, float defaultValue = 0) => Data.TryGetValue(key, out var v) && v is float f ? f : defaultValue;
		public static string GetString(string key, string defaultValue = "") => Data.TryGetValue(key, out var v) && v is string s ? s : defaultValue;
		public static bool HasKey(string key) => Data.ContainsKey(key);
		public static void DeleteKey(string key) => Data.Remove(key);
		public static void DeleteAll() => Data.Clear();
		public static void Save()
		{
			if (s_Data == null) return;
			// Unity keeps prefs in the registry or a platform plist rather than in this JSON file;
			// here keys are grouped by stored type into int, float and string sections, the shape
			// the Data getter parses back.
			var o = new Dictionary<string, Dictionary<string, object>> { ["int"] = new(), ["float"] = new(), ["string"] = new() };
			foreach (var p in s_Data) o[p.Value is int ? "int" : p.Value is float ? "float" : "string"][p.Key] = p.Value;
			var json = JsonSerializer.Serialize(o, new JsonSerializerOptions { WriteIndented = true });
			File.WriteAllText(FilePath, json);
		}
	}
}
