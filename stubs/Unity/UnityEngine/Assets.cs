// Stand-in for Unity's asset types: ScriptableObject, TextAsset, and blank art (Sprite, Texture, Texture2D, Material, Shader, AudioClip, Font).
using System;
using System.Text;

namespace UnityEngine
{
	public class ScriptableObject : Object
	{
		public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
		public static ScriptableObject CreateInstance(Type type)
		{
			var so = (ScriptableObject)Activator.CreateInstance(type, true);
			Serial.Defaults(so, 0);
			so.name = "";
			try { MonoBehaviour.FindMethod(type, "Awake")?.Invoke(so, null); MonoBehaviour.FindMethod(type, "OnEnable")?.Invoke(so, null); }
			catch (System.Reflection.TargetInvocationException e) { Debug.LogException(e.InnerException); }
			return so;
		}
	}

	public class TextAsset : Object
	{
		readonly byte[] m_Bytes;
		public TextAsset() : this("") { }
		public TextAsset(string text) { m_Bytes = Encoding.UTF8.GetBytes(text ?? ""); }
		internal TextAsset(byte[] bytes) { m_Bytes = bytes; }
		public string text => Encoding.UTF8.GetString(m_Bytes).TrimStart('\uFEFF');
		public byte[] bytes => m_Bytes;
		public override string ToString() => text;
	}


	public class Texture : Object
	{
		public virtual int width { get; set; } = 2;
		public virtual int height { get; set; } = 2;
	}

	public class Texture2D : Texture
	{
		public Texture2D(int width, int height) { this.width = width; this.height = height; }
		internal Texture2D() { }
		/// <summary>
		/// This is always false in this stub. In Unity, a texture created from script is readable.
		/// </summary>
		public bool isReadable => false;
		/// <summary>
		/// This always gives Color.clear here, unlike Unity, which returns the stored pixel.
		/// </summary>
		public Color GetPixel(int x, int y) => Color.clear;
	}

	public class Sprite : Object
	{
		public Texture2D texture { get; internal set; } = new Texture2D(2, 2);
		public Rect rect { get; internal set; } = new Rect(0, 0, 2, 2);
		public Vector2 pivot { get; internal set; } = new Vector2(1, 1);
		public float pixelsPerUnit { get; internal set; } = 100;
		public Bounds bounds => new Bounds(Vector3.zero, new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0));
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100) =>
			new Sprite { texture = texture, rect = rect, pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height), pixelsPerUnit = pixelsPerUnit };
	}

	public class Shader : Object
	{
		/// <summary>
		/// This always returns a new Shader, even for a name that does not exist. Unity returns
		/// null when no shader has that name.
		/// </summary>
		public static Shader Find(string name) => new Shader { name = name };
		public static void WarmupAllShaders() { }
	}

	public class Material : Object
	{
		public Shader shader { get; set; }
		public Color color { get; set; } = Color.white;
		public Material() { }
		public Material(Shader shader) { this.shader = shader; name = shader?.name ?? ""; }
		public Material(Material source) { shader = source.shader; color = source.color; name = source.name; }
		/// <summary>
		/// The value is ignored here. Unity stores it on the material.
		/// </summary>
		public void SetFloat(string name, float value) { }
		/// <summary>
		/// Only "_Color" is kept, and other names are dropped. Unity stores any named color
		/// property.
		/// </summary>
		public void SetColor(string name, Color value) { if (name == "_Color") color = value; }
	}

	public class AudioClip : Object
	{
		public float length { get; set; } = 1;
	}

	public class Font : Object { }
}
