// Stand-in for UnityEngine.JsonUtility, following Unity's rules: serialized fields of [Serializable] types, arrays and List<T>, enums as numbers; no dictionaries, properties or Object references.
using System;
using System.Collections;
using System.Globalization;
using System.Reflection;
using System.Text;
using System.Text.Json;

namespace UnityEngine
{
	public static class JsonUtility
	{
		public static string ToJson(object obj) => ToJson(obj, false);
		public static string ToJson(object obj, bool prettyPrint)
		{
			if (obj == null) return "";
			var t = obj.GetType();
			if (t.IsPrimitive || t == typeof(string) || t.IsArray || Serial.ElementType(t) != null) throw new ArgumentException("JSON must represent an object type.");
			var sb = new StringBuilder();
			WriteObject(sb, obj, prettyPrint, 0);
			return sb.ToString();
		}

		static void WriteObject(StringBuilder sb, object obj, bool pretty, int depth)
		{
			var fields = Serial.Fields(obj.GetType());
			sb.Append('{');
			for (int i = 0; i < fields.Length; i++)
			{
				if (i > 0) sb.Append(',');
				Line(sb, pretty, depth + 1);
				sb.Append('"').Append(fields[i].Name).Append(pretty ? "\": " : "\":");
				WriteValue(sb, fields[i].GetValue(obj), fields[i].FieldType, pretty, depth + 1);
			}
			if (fields.Length > 0) Line(sb, pretty, depth);
			sb.Append('}');
		}
		static void Line(StringBuilder sb, bool pretty, int depth) { if (pretty) sb.Append('\n').Append(' ', depth * 4); }

		static void WriteValue(StringBuilder sb, object v, Type t, bool pretty, int depth)
		{
			var e = Serial.ElementType(t);
			if (e != null)
			{
				sb.Append('[');
				int n = 0;
				if (v != null) foreach (var x in (IEnumerable)v)
					{
						if (n++ > 0) sb.Append(',');
						Line(sb, pretty, depth + 1);
						WriteValue(sb, x, e, pretty, depth + 1);
					}
				if (n > 0) Line(sb, pretty, depth);
				sb.Append(']');
			}
			else if (t == typeof(string)) sb.Append(JsonSerializer.Serialize((string)v ?? "", Opts));
			else if (t == typeof(bool)) sb.Append((bool)v ? "true" : "false");
			else if (t.IsEnum) sb.Append(Convert.ToInt64(v).ToString(CultureInfo.InvariantCulture));
			else if (t == typeof(float)) sb.Append(((float)v).ToString("R", CultureInfo.InvariantCulture));
			else if (t == typeof(double)) sb.Append(((double)v).ToString("R", CultureInfo.InvariantCulture));
			else if (t == typeof(char)) sb.Append((int)(char)v);
			else if (t.IsPrimitive) sb.Append(Convert.ToString(v, CultureInfo.InvariantCulture));
			else if (typeof(Object).IsAssignableFrom(t)) sb.Append("{\"instanceID\":").Append(v is Object o && o ? o.GetInstanceID() : 0).Append('}');
			else WriteObject(sb, v ?? Serial.New(t), pretty, depth);
		}
		static readonly JsonSerializerOptions Opts = new JsonSerializerOptions { Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

		public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));
		public static object FromJson(string json, Type type)
		{
			if (string.IsNullOrEmpty(json)) return null;
			if (type.IsAbstract || typeof(Object).IsAssignableFrom(type)) throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");
			var obj = Serial.New(type);
			Read(Parse(json), obj);
			Serial.Defaults(obj);
			return obj;
		}
		public static void FromJsonOverwrite(string json, object objectToOverwrite)
		{
			if (string.IsNullOrEmpty(json)) return;
			if (objectToOverwrite == null) throw new ArgumentNullException(nameof(objectToOverwrite));
			Read(Parse(json), objectToOverwrite);
			Serial.Defaults(objectToOverwrite);
		}

		static JsonElement Parse(string json)
		{
			// Malformed text surfaces here as System.Text.Json's JsonException, while Unity
			// reports a JSON parse error as an ArgumentException.
			using var doc = JsonDocument.Parse(json, new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip });
			if (doc.RootElement.ValueKind != JsonValueKind.Object) throw new ArgumentException("JSON must represent an object type.");
			return doc.RootElement.Clone();
		}

		static void Read(JsonElement el, object obj)
		{
			foreach (var f in Serial.Fields(obj.GetType()))
				if (el.TryGetProperty(f.Name, out var v) && !typeof(Object).IsAssignableFrom(f.FieldType))
					f.SetValue(obj, Value(v, f.FieldType, f.GetValue(obj)));
		}

		static object Value(JsonElement v, Type t, object old)
		{
			try
			{
				var e = Serial.ElementType(t);
				if (e != null)
				{
					if (v.ValueKind != JsonValueKind.Array) return old;
					var arr = Array.CreateInstance(e, v.GetArrayLength());
					int i = 0;
					foreach (var x in v.EnumerateArray()) arr.SetValue(Value(x, e, null), i++);
					if (t.IsArray) return arr;
					var list = (IList)Activator.CreateInstance(t);
					foreach (var x in arr) list.Add(x);
					return list;
				}
				if (t == typeof(string)) return v.ValueKind == JsonValueKind.String ? v.GetString() : v.ValueKind == JsonValueKind.Null ? old : v.GetRawText();
				if (t == typeof(bool)) return v.ValueKind == JsonValueKind.True || (v.ValueKind == JsonValueKind.Number && v.GetDouble() != 0);
				if (t.IsEnum) return v.ValueKind == JsonValueKind.Number ? Enum.ToObject(t, (long)v.GetDouble()) : old ?? Activator.CreateInstance(t);
				if (t.IsPrimitive)
				{
					if (v.ValueKind != JsonValueKind.Number) return old ?? Activator.CreateInstance(t);
					if (t == typeof(float)) return v.GetSingle();
					if (t == typeof(double)) return v.GetDouble();
					if (t == typeof(long)) return v.TryGetInt64(out var l) ? l : (long)v.GetDouble();
					if (t == typeof(ulong)) return v.TryGetUInt64(out var u) ? u : (ulong)v.GetDouble();
					if (t == typeof(char)) return (char)v.GetInt32();
					return Convert.ChangeType(v.TryGetInt64(out var n) ? n : (long)v.GetDouble(), t, CultureInfo.InvariantCulture);
				}
				if (v.ValueKind != JsonValueKind.Object) return old ?? Serial.New(t);
				var obj = old ?? Serial.New(t);
				Read(v, obj);
				return obj;
			}
			catch (Exception ex) when (ex is FormatException || ex is OverflowException || ex is InvalidOperationException) { return old; }
		}
	}
}
