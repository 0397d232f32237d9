// Stand-in for Unity's asset bundles (AssetBundle, AssetBundleManifest, Caching, CachedAssetBundle,
// Hash128, UnityWebRequestAssetBundle, DownloadHandlerAssetBundle): a bundle is one JSON asset,
// read with JsonUtility into the type asked for; it holds no scenes. The manifest bundle's JSON is
// {"bundles":[{"name":"db","hash":"<32 hex digits>"}]}. Nothing is cached.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Networking;

namespace UnityEngine
{
	public class AssetBundle : Object
	{
		internal string json;

		/// <summary>
		/// Any name gives the one asset here, whereas Unity gives null for a name the bundle lacks.
		/// </summary>
		public T LoadAsset<T>(string name) where T : Object { return LoadAllAssets<T>().FirstOrDefault(); }

		public T[] LoadAllAssets<T>() where T : Object
		{
			var asset = typeof(ScriptableObject).IsAssignableFrom(typeof(T))
				? (T)(Object)ScriptableObject.CreateInstance(typeof(T))
				: (T)Activator.CreateInstance(typeof(T), true);
			JsonUtility.FromJsonOverwrite(json, asset);
			return new[] { asset };
		}

		public string[] GetAllScenePaths() { return new string[0]; }
		/// <summary>
		/// Does nothing here; Unity frees the bundle.
		/// </summary>
		public void Unload(bool unloadAllLoadedObjects) { }
	}

	public class AssetBundleManifest : Object
	{
		[Serializable]
		class Entry
		{
			public string name;
			public string hash;
		}

		[SerializeField] List<Entry> bundles = new List<Entry>();

		public string[] GetAllAssetBundles() { return bundles.Select(x => x.name).ToArray(); }

		public Hash128 GetAssetBundleHash(string assetBundleName)
		{
			var e = bundles.FirstOrDefault(x => x.name == assetBundleName);
			return e == null ? default(Hash128) : Hash128.Parse(e.hash);
		}
	}

	public struct Hash128 : IEquatable<Hash128>
	{
		readonly string hex;
		Hash128(string hex) { this.hex = hex; }

		public bool isValid { get { return hex != null && hex.Any(c => c != '0'); } }

		public static Hash128 Parse(string hashString)
		{
			var h = new string((hashString ?? "").ToLowerInvariant().Where(Uri.IsHexDigit).ToArray());
			return new Hash128(h.Length >= 32 ? h.Substring(0, 32) : h.PadRight(32, '0'));
		}

		public override string ToString() { return hex ?? new string('0', 32); }
		public bool Equals(Hash128 other) { return ToString() == other.ToString(); }
		public override bool Equals(object obj) { return obj is Hash128 && Equals((Hash128)obj); }
		public override int GetHashCode() { return ToString().GetHashCode(); }
		public static bool operator ==(Hash128 a, Hash128 b) { return a.Equals(b); }
		public static bool operator !=(Hash128 a, Hash128 b) { return !a.Equals(b); }
	}

	public struct CachedAssetBundle
	{
		public string name { get; set; }
		public Hash128 hash { get; set; }
		public CachedAssetBundle(string name, Hash128 hash) { this.name = name; this.hash = hash; }
	}

	public static class Caching
	{
		public static bool compressionEnabled { get; set; }
		public static bool ClearCache() { return true; }
		public static bool ClearOtherCachedVersions(string assetBundleName, Hash128 hash) { return true; }
		public static void GetCachedVersions(string assetBundleName, List<Hash128> outCachedVersions) { }
		public static bool IsVersionCached(string url, Hash128 hash) { return false; }
		public static bool IsVersionCached(CachedAssetBundle cachedBundle) { return false; }
	}
}

namespace UnityEngine.Networking
{
	public static class UnityWebRequestAssetBundle
	{
		/// <summary>
		/// The crc is ignored here; Unity checks a nonzero crc against the download and fails the
		/// request on a mismatch.
		/// </summary>
		public static UnityWebRequest GetAssetBundle(string uri, uint crc = 0) { return new UnityWebRequest(uri, UnityWebRequest.kHttpVerbGET, new DownloadHandlerAssetBundle(), null); }
		public static UnityWebRequest GetAssetBundle(string uri, CachedAssetBundle cachedAssetBundle, uint crc = 0) { return GetAssetBundle(uri, crc); }
		public static UnityWebRequest GetAssetBundle(string uri, Hash128 hash, uint crc = 0) { return GetAssetBundle(uri, crc); }
	}

	public class DownloadHandlerAssetBundle : DownloadHandler
	{
		/// <summary>The bundle read from a successful answer; null otherwise, as in Unity.</summary>
		public AssetBundle assetBundle { get; private set; }

		internal override void Receive(byte[] body)
		{
			base.Receive(body);
			// assetBundle stays null until GetContent runs, unlike Unity, where a successful
			// download already sets it.
			assetBundle = null;
		}

		public static AssetBundle GetContent(UnityWebRequest www)
		{
			var h = www.downloadHandler as DownloadHandlerAssetBundle;
			if (h == null || www.result != UnityWebRequest.Result.Success || h.data == null) return null;
			return h.assetBundle ?? (h.assetBundle = new AssetBundle { json = h.text, name = System.IO.Path.GetFileName(new Uri(www.url).AbsolutePath) });
		}
	}

	public static class UnityWebRequestTexture
	{
		public static UnityWebRequest GetTexture(string uri) { return new UnityWebRequest(uri, UnityWebRequest.kHttpVerbGET, new DownloadHandlerTexture(), null); }
		public static UnityWebRequest GetTexture(string uri, bool nonReadable) { return GetTexture(uri); }
	}

	public class DownloadHandlerTexture : DownloadHandler
	{
		/// <summary>
		/// Each read gives a new blank 2×2 texture, whatever bytes arrived; Unity decodes the
		/// downloaded image.
		/// </summary>
		public Texture2D texture { get { return data == null ? null : new Texture2D(2, 2); } }

		public static Texture2D GetContent(UnityWebRequest www)
		{
			var h = www.downloadHandler as DownloadHandlerTexture;
			return h == null ? null : h.texture;
		}
	}
}
