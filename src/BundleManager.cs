/*
 * Finds and downloads Unity asset bundles. It prefers a manifest fetched from the server's static
 * URL and falls back to one packed inside the application. Initialize runs InitRemote and then
 * InitLocal; the local manifest is fetched only when no remote one arrived, and the chain throws
 * if neither did. Request turns a bundle name into a hash and URI through GetBundleInfo and starts
 * a cached download. When the stored app version differs from Application.version, the Unity cache
 * is cleared, which drops bundles cached under another app version.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;

public class BundleManager : MonoBehaviour
{
	private enum Source
	{
		Local = 0,
		Remote = 1
	}

	/// <summary>
	/// Pairs the cache key (bundle name plus hash), which Unity uses for versioned caching, with
	/// the download URI. A null uri becomes an empty string.
	/// </summary>
	private class BundleInfo
	{
		public CachedAssetBundle Cache { get; private set; }

		public string Uri { get; private set; }

		public BundleInfo(string name, Hash128 hash, string uri = null)
		{
			Cache = new CachedAssetBundle(name, hash);
			Uri = ((uri == null) ? string.Empty : uri);
		}

		public override string ToString()
		{
			return string.Format("<Bundle: {0}, {1}, {2}>", Cache.name, Cache.hash, Uri);
		}
	}

	private AssetBundleManifest remoteManifest;

	private AssetBundleManifest localManifest;

	/// <summary>
	/// The app version recorded at the last cache clear; null until first set.
	/// </summary>
	private string Version
	{
		get
		{
			return PlayerPrefs.GetString("BundleManager.Version", null);
		}
		set
		{
			PlayerPrefs.SetString("BundleManager.Version", value);
		}
	}

	/// <summary>
	/// True once either manifest has loaded. GetBundleInfo can find only bundles listed in a
	/// manifest or already cached.
	/// </summary>
	public bool Initialized
	{
		get
		{
			return remoteManifest != null || localManifest != null;
		}
	}

	public Promise Initialize()
	{
		// Set before any download, so bundles are cached uncompressed.
		Caching.compressionEnabled = false;
		if (Version != Application.version)
		{
			Caching.ClearCache();
			Version = Application.version;
		}
		return Promise.Resolved(null).Then((Func<Promise>)InitRemote).Then((Func<Promise>)InitLocal)
			.Then((Action)delegate
			{
				if (!Initialized)
				{
					throw new Exception("Can't fetch either remote or local manifest");
				}
			});
	}

	/// <summary>
	/// Skipped when the server session is not authorized. A failed fetch is swallowed by the empty
	/// error handler, which leaves remoteManifest null so InitLocal runs its fallback.
	/// </summary>
	private Promise InitRemote()
	{
		if (!App.ServerManager.Authorized)
		{
			return null;
		}
		App.Log(this, "Initialize#Remote");
		return FetchManifest(GetBundleUrlRemote("manifest")).Then(delegate(AssetBundleManifest manifest)
		{
			remoteManifest = manifest;
		}, delegate(Exception e)
		{
		});
	}

	private Promise InitLocal()
	{
		if (remoteManifest != null)
		{
			return Promise.Resolved(null);
		}
		App.Log(this, "Initialize#Local");
		return FetchManifest(GetBundleUrlLocal("manifest")).Then(delegate(AssetBundleManifest manifest)
		{
			localManifest = manifest;
		}, delegate(Exception e)
		{
		});
	}

	/// <summary>
	/// Wraps the coroutine in a Promise. It is fulfilled with the manifest on success, and with
	/// null on a 404 or on any exception while reading the bundle.
	/// </summary>
	private Promise FetchManifest(string uri)
	{
		Promise promise = new Promise();
		StartCoroutine(FetchManifest(promise, uri));
		return promise;
	}

	private IEnumerator FetchManifest(Promise promise, string uri)
	{
		App.Log(this, "Initialize#Fetch " + uri);
		UnityWebRequestAsyncOperation manifestAsync = UnityWebRequestAssetBundle.GetAssetBundle(uri).SendWebRequest();
		yield return manifestAsync;
		try
		{
			// A manifest missing on the server counts as absent, not as an error.
			if (manifestAsync.webRequest.responseCode == 404)
			{
				promise.Fulfill(null);
				yield break;
			}
			AssetBundle bundle = DownloadHandlerAssetBundle.GetContent(manifestAsync.webRequest);
			// The manifest bundle stores its manifest under the fixed asset name
			// "AssetBundleManifest".
			AssetBundleManifest manifest = bundle.LoadAsset<AssetBundleManifest>("AssetBundleManifest");
			if (manifest == null)
			{
				throw new Exception("AssetBundleManifest doesn't exits");
			}
			promise.Fulfill(manifest);
		}
		catch (Exception e)
		{
			App.LogException(this, e);
			promise.Fulfill(null);
		}
	}

	public UnityWebRequestAsyncOperation Request(string bundleName)
	{
		BundleInfo bundleInfo = GetBundleInfo(bundleName);
		App.Log(this, "Request: " + bundleInfo);
		// Removes every cached copy of this bundle except the one with the chosen hash, so only
		// one version per bundle name stays on disk.
		Caching.ClearOtherCachedVersions(bundleInfo.Cache.name, bundleInfo.Cache.hash);
		return UnityWebRequestAssetBundle.GetAssetBundle(bundleInfo.Uri, bundleInfo.Cache).SendWebRequest();
	}

	/// <summary>
	/// Checks sources in this order: a remote-manifest entry first, then any cached version with an
	/// empty URI, then the local manifest. Example: bundle "x" is not in the remote manifest but is
	/// cached under hash H, so the result is &lt;Bundle: x, H, &gt; and the cached copy is used.
	/// </summary>
	private BundleInfo GetBundleInfo(string bundleName)
	{
		if (remoteManifest != null && remoteManifest.GetAllAssetBundles().Any((string x) => x == bundleName))
		{
			return new BundleInfo(bundleName, remoteManifest.GetAssetBundleHash(bundleName), GetBundleUrlRemote(bundleName));
		}
		Hash128 bundleCacheHash128 = GetBundleCacheHash128(bundleName);
		if (bundleCacheHash128.isValid)
		{
			return new BundleInfo(bundleName, bundleCacheHash128);
		}
		if (localManifest != null && localManifest.GetAllAssetBundles().Any((string x) => x == bundleName))
		{
			return new BundleInfo(bundleName, localManifest.GetAssetBundleHash(bundleName), GetBundleUrlLocal(bundleName));
		}
		throw new Exception("Bundle '" + bundleName + "' can't be located");
	}

	/// <summary>
	/// Returns the first cached hash, or default Hash128 when none is cached; its isValid is false.
	/// </summary>
	private Hash128 GetBundleCacheHash128(string bundleName)
	{
		List<Hash128> list = new List<Hash128>();
		Caching.GetCachedVersions(bundleName, list);
		return list.FirstOrDefault();
	}

	private string GetBundleUrlRemote(string bundleName)
	{
		return App.ServerManager.Session.StaticURL + bundleName;
	}

	/// <summary>
	/// Uses the jar:file path format for files under assets/ inside an Android package.
	/// </summary>
	private string GetBundleUrlLocal(string bundleName)
	{
		return "jar:file://" + Application.dataPath + "!/assets/" + bundleName;
	}
}
