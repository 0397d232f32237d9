// Stand-in for Unity IAP's MiniJson (UnityEngine.Purchasing): a plain JSON encoder/decoder.
// Objects decode to Dictionary<string, object>, arrays to List<object>, integers to long,
// other numbers to double, and strings, bools and null as they are.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace UnityEngine.Purchasing
{
	public static class MiniJson
	{
		public static string JsonEncode(object json)
		{
			var sb = new StringBuilder();
			Write(sb, json);
			return sb.ToString();
		}

		public static object JsonDecode(string json)
		{
			if (json == null) return null;
			int i = 0;
			try
			{
				var v = Read(json, ref i);
				Skip(json, ref i);
				return i == json.Length ? v : null;
			}
			catch (FormatException) { return null; }
			catch (IndexOutOfRangeException) { return null; }
		}

		static void Write(StringBuilder sb, object v)
		{
			switch (v)
			{
				case null: sb.Append("null"); break;
				case string s: WriteString(sb, s); break;
				case bool b: sb.Append(b ? "true" : "false"); break;
				case char c: WriteString(sb, c.ToString()); break;
				case IDictionary d:
					sb.Append('{');
					var first = true;
					foreach (DictionaryEntry e in d)
					{
						if (!first) sb.Append(',');
						first = false;
						WriteString(sb, e.Key.ToString());
						sb.Append(':');
						Write(sb, e.Value);
					}
					sb.Append('}');
					break;
				case IEnumerable list:
					sb.Append('[');
					var firstItem = true;
					foreach (var x in list)
					{
						if (!firstItem) sb.Append(',');
						firstItem = false;
						Write(sb, x);
					}
					sb.Append(']');
					break;
				case float f: sb.Append(f.ToString("R", CultureInfo.InvariantCulture)); break;
				case double d2: sb.Append(d2.ToString("R", CultureInfo.InvariantCulture)); break;
				case IConvertible n when v.GetType().IsPrimitive || v is decimal: sb.Append(n.ToString(CultureInfo.InvariantCulture)); break;
				// An enum is written as its number here, whereas MiniJSON writes other values,
				// enums included, as the string of their name.
				case Enum en: sb.Append(Convert.ToInt64(en)); break;
				default: WriteString(sb, v.ToString()); break;
			}
		}

		static void WriteString(StringBuilder sb, string s)
		{
			sb.Append('"');
			foreach (var c in s)
			{
				switch (c)
				{
					case '"': sb.Append("\\\""); break;
					case '\\': sb.Append("\\\\"); break;
					case '\n': sb.Append("\\n"); break;
					case '\r': sb.Append("\\r"); break;
					case '\t': sb.Append("\\t"); break;
					case '\b': sb.Append("\\b"); break;
					case '\f': sb.Append("\\f"); break;
					default:
						if (c < ' ') sb.Append("\\u").Append(((int)c).ToString("x4"));
						else sb.Append(c);
						break;
				}
			}
			sb.Append('"');
		}

		static void Skip(string s, ref int i)
		{
			while (i < s.Length && char.IsWhiteSpace(s[i])) i++;
		}

		static object Read(string s, ref int i)
		{
			Skip(s, ref i);
			var c = s[i];
			if (c == '{')
			{
				var d = new Dictionary<string, object>();
				i++;
				Skip(s, ref i);
				if (s[i] == '}') { i++; return d; }
				while (true)
				{
					Skip(s, ref i);
					if (s[i] != '"') throw new FormatException();
					var key = ReadString(s, ref i);
					Skip(s, ref i);
					if (s[i++] != ':') throw new FormatException();
					d[key] = Read(s, ref i);
					Skip(s, ref i);
					c = s[i++];
					if (c == '}') return d;
					if (c != ',') throw new FormatException();
				}
			}
			if (c == '[')
			{
				var l = new List<object>();
				i++;
				Skip(s, ref i);
				if (s[i] == ']') { i++; return l; }
				while (true)
				{
					l.Add(Read(s, ref i));
					Skip(s, ref i);
					c = s[i++];
					if (c == ']') return l;
					if (c != ',') throw new FormatException();
				}
			}
			if (c == '"') return ReadString(s, ref i);
			if (Word(s, ref i, "true")) return true;
			if (Word(s, ref i, "false")) return false;
			if (Word(s, ref i, "null")) return null;
			int start = i;
			while (i < s.Length && "+-0123456789.eE".IndexOf(s[i]) >= 0) i++;
			var num = s.Substring(start, i - start);
			if (num.Length == 0) throw new FormatException();
			if (num.IndexOfAny(new[] { '.', 'e', 'E' }) < 0 && long.TryParse(num, NumberStyles.Integer, CultureInfo.InvariantCulture, out var n)) return n;
			return double.Parse(num, NumberStyles.Float, CultureInfo.InvariantCulture);
		}

		static bool Word(string s, ref int i, string w)
		{
			if (string.CompareOrdinal(s, i, w, 0, w.Length) != 0) return false;
			i += w.Length;
			return true;
		}

		static string ReadString(string s, ref int i)
		{
			var sb = new StringBuilder();
			i++;
			while (true)
			{
				var c = s[i++];
				if (c == '"') return sb.ToString();
				if (c != '\\') { sb.Append(c); continue; }
				c = s[i++];
				switch (c)
				{
					case 'n': sb.Append('\n'); break;
					case 'r': sb.Append('\r'); break;
					case 't': sb.Append('\t'); break;
					case 'b': sb.Append('\b'); break;
					case 'f': sb.Append('\f'); break;
					case 'u': sb.Append((char)int.Parse(s.Substring(i, 4), NumberStyles.HexNumber)); i += 4; break;
					default: sb.Append(c); break;
				}
			}
		}
	}
}
