// Stand-in for Unity's serialization rules (which fields Unity stores), used by Instantiate, JsonUtility and the scene placeholders.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	internal static class Serial
	{
		const BindingFlags Inst = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
		static readonly Dictionary<Type, FieldInfo[]> s_Fields = new Dictionary<Type, FieldInfo[]>(), s_All = new Dictionary<Type, FieldInfo[]>();
		static readonly Assembly Engine = typeof(Object).Assembly;

		static bool IsBase(Type t) => t == null || t == typeof(object) || t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour) || t == typeof(ScriptableObject) || t == typeof(ValueType);

		/// <summary>The fields Unity serializes, base class first: public or [SerializeField], not static/readonly/[NonSerialized], of a serializable type.</summary>
		public static FieldInfo[] Fields(Type type)
		{
			lock (s_Fields)
			{
				if (s_Fields.TryGetValue(type, out var r)) return r;
				var list = new List<FieldInfo>();
				for (var t = type; !IsBase(t); t = t.BaseType)
					list.InsertRange(0, t.GetFields(Inst).Where(f => !f.IsInitOnly && (f.Attributes & FieldAttributes.NotSerialized) == 0 && !f.IsLiteral
						&& (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && IsSerializable(f.FieldType)));
				return s_Fields[type] = list.ToArray();
			}
		}

		// Engine stand-in types keep all their state (as Unity's native components serialize theirs).
		static FieldInfo[] CopyList(Type type)
		{
			if (type.Assembly != Engine) return Fields(type);
			lock (s_All)
			{
				if (s_All.TryGetValue(type, out var r)) return r;
				var list = new List<FieldInfo>();
				// Runtime listeners (delegates) are not copied, as in Unity.
				for (var t = type; !IsBase(t) && t != typeof(Transform); t = t.BaseType)
					list.AddRange(t.GetFields(Inst).Where(f => !f.IsLiteral && !f.IsInitOnly && !IsDelegate(f.FieldType) && !IsDelegate(ElementType(f.FieldType))));
				return s_All[type] = list.ToArray();
			}
		}

		static bool IsDelegate(Type t) => t != null && typeof(Delegate).IsAssignableFrom(t);
		public static Type ElementType(Type t) => t.IsArray ? t.GetElementType() : t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) ? t.GetGenericArguments()[0] : null;

		public static bool IsSerializable(Type t)
		{
			var e = ElementType(t);
			if (e != null) return ElementType(e) == null && IsSerializable(e);
			return t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t) || IsPlainSerializable(t);
		}

		// A [Serializable] class or struct of the game or of the engine (not a .NET collection or delegate).
		public static bool IsPlainSerializable(Type t) =>
			t.IsDefined(typeof(SerializableAttribute), false) && !t.IsAbstract && !t.IsPrimitive && !t.IsEnum && !typeof(Delegate).IsAssignableFrom(t)
			&& !(t.Namespace ?? "").StartsWith("System") && !typeof(Object).IsAssignableFrom(t);

		/// <summary>Copies the serialized state of src into dst, remapping Object references through map.</summary>
		public static void CopyFields(object src, object dst, Dictionary<Object, Object> map)
		{
			foreach (var f in CopyList(src.GetType())) f.SetValue(dst, Clone(f.GetValue(src), map, 0));
			Defaults(dst, 0);
		}

		/// <summary>What Unity's serializer leaves in a new or loaded object: serialized strings, arrays, lists and
		/// [Serializable] class fields are never null (Object references stay null).</summary>
		public static void Defaults(object obj, int depth = 0)
		{
			// Filling stops after eight nested levels, while Unity's serializer goes down to a
			// depth of ten.
			if (depth > 7) return;
			foreach (var f in Fields(obj.GetType()))
			{
				var t = f.FieldType;
				if (t.IsValueType || typeof(Object).IsAssignableFrom(t)) continue;
				var v = f.GetValue(obj);
				var e = ElementType(t);
				if (v == null) f.SetValue(obj, v = t == typeof(string) ? "" : t.IsArray ? Array.CreateInstance(e, 0) : e != null ? Activator.CreateInstance(t) : New(t));
				if (e == null) { if (!(v is string)) Defaults(v, depth + 1); }
				else if (IsPlainSerializable(e))
				{
					var l = (IList)v;
					for (int i = 0; i < l.Count; i++) { var x = l[i] ?? New(e); Defaults(x, depth + 1); l[i] = x; }
				}
			}
		}

		public static object Clone(object v, Dictionary<Object, Object> map, int depth)
		{
			switch (v)
			{
				case null: return null;
				case Object o: return map != null && map.TryGetValue(o, out var m) ? m : o;
				case string _: return v;
			}
			var t = v.GetType();
			if (t.IsPrimitive || t.IsEnum) return v;
			if (depth > 10) return null;
			if (v is Array a)
			{
				var r = Array.CreateInstance(t.GetElementType(), a.Length);
				for (int i = 0; i < a.Length; i++) r.SetValue(Clone(a.GetValue(i), map, depth + 1), i);
				return r;
			}
			if (ElementType(t) != null)
			{
				var l = (IList)Activator.CreateInstance(t);
				foreach (var x in (IList)v) l.Add(Clone(x, map, depth + 1));
				return l;
			}
			if (v is IDictionary d && t.GetConstructor(Type.EmptyTypes) != null)
			{
				var nd = (IDictionary)Activator.CreateInstance(t);
				foreach (DictionaryEntry e in d) nd[e.Key] = Clone(e.Value, map, depth + 1);
				return nd;
			}
			if (!IsPlainSerializable(t)) return v;
			var n = New(t);
			CopyFields(v, n, map);
			return n;
		}

		public static object New(Type t) => t.IsValueType || t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
			? Activator.CreateInstance(t, true) : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t);
	}

	/// <summary>The blank references a loaded scene would have given (DESIGN.md "Serialized references").</summary>
	internal static class Placeholders
	{
		/// <summary>
		/// Unity leaves an unassigned reference null, but here a null GameObject, concrete
		/// component or creatable non-ScriptableObject field gets a new child object named after
		/// the field; this recurses into the components it adds, skips types already on the path
		/// and stops past eight types deep.
		/// </summary>
		public static void Fill(Component c, HashSet<Type> path, List<Component> added)
		{
			if (!path.Add(c.GetType()) || path.Count > 8) return;
			Serial.Defaults(c);
			foreach (var f in Serial.Fields(c.GetType()))
			{
				var ft = f.FieldType;
				if (!typeof(Object).IsAssignableFrom(ft) || (Object)f.GetValue(c) != null) continue;
				if (ft == typeof(GameObject)) f.SetValue(c, Child(c, f.Name).gameObject);
				else if (typeof(Component).IsAssignableFrom(ft))
				{
					if (ft.IsAbstract || ft == typeof(Component) || ft == typeof(Behaviour) || ft == typeof(MonoBehaviour) || path.Contains(ft)) continue;
					var t = Child(c, f.Name);
					if (typeof(Transform).IsAssignableFrom(ft)) { f.SetValue(c, ft == typeof(RectTransform) ? t.gameObject.Add(ft, added) : t); continue; }
					var list = new List<Component>();
					var n = t.gameObject.Add(ft, list);
					added.AddRange(list);
					f.SetValue(c, n);
					foreach (var x in list) Fill(x, new HashSet<Type>(path), added);
				}
				else if (!typeof(ScriptableObject).IsAssignableFrom(ft) && !ft.IsAbstract && ft.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
				{
					var o = (Object)Activator.CreateInstance(ft, true);
					o.name = f.Name;
					f.SetValue(c, o);
				}
			}
			path.Remove(c.GetType());
		}

		static Transform Child(Component c, string name)
		{
			var go = new GameObject(name, c.transform is RectTransform, true);
			go.transform.SetParentRaw(c.transform);
			return go.transform;
		}
	}
}
