/*
 * Keeps downloaded asset bundles in a static table keyed by url and version, each with a reference
 * count. downloadAssetBundle is a coroutine that fetches a bundle and stores it with zero
 * references. Acquire and Release raise and lower that count, and Release unloads and drops the
 * bundle once the count falls to zero or below.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The downloaded content bundles, kept by url and version while something holds them.
/// </summary>
public static class AssetBundleManager
{
	class AssetBundleRef
	{
		public AssetBundle assetBundle;
		public int references;
	}

	static readonly Dictionary<string, AssetBundleRef> bundles = new Dictionary<string, AssetBundleRef>();

	static string Key(string url, int version)
	{
		// For url "units" with version 3 the key is "units@3", so each version of a url has its
		// own entry.
		return url + "@" + version;
	}

	/// <summary>Where the bundles are served: the content host, reached as the session reaches the lobby proxy.</summary>
	public static string HomeURL()
	{
		Lanes.ClientSession session = Lanes.ClientSession.instance;
		// A local session takes precedence over a custom IP, and a custom IP over the master
		// server address.
		return "http://" + (session.localhost ? "127.0.0.1" : session.useCustomIP ? session.customIP : Lanes.Globals.MasterServerIP) + "/AssetBundles/";
	}

	public static AssetBundle getAssetBundle(string url, int version)
	{
		AssetBundleRef abRef;
		return bundles.TryGetValue(Key(url, version), out abRef) ? abRef.assetBundle : null;
	}

	public static IEnumerator downloadAssetBundle(string url, int version)
	{
		string key = Key(url, version);
		if (bundles.ContainsKey(key))
		{
			yield break;
		}
		WWW www = new WWW(url);
		yield return www;
		if (!string.IsNullOrEmpty(www.error))
		{
			Debug.LogError("AssetBundleManager : can't download " + url + " : " + www.error);
			yield break;
		}
		// Checked again after the download because another coroutine for the same key may have
		// stored it in the meantime, and Dictionary.Add throws on a duplicate key.
		if (!bundles.ContainsKey(key))
		{
			bundles.Add(key, new AssetBundleRef { assetBundle = www.assetBundle });
		}
	}

	public static void Acquire(string url, int version)
	{
		AssetBundleRef abRef;
		if (bundles.TryGetValue(Key(url, version), out abRef))
		{
			abRef.references++;
		}
	}

	public static void Release(string url, int version)
	{
		string key = Key(url, version);
		AssetBundleRef abRef;
		if (bundles.TryGetValue(key, out abRef) && --abRef.references <= 0)
		{
			// Unload(false) frees the bundle but keeps assets already loaded from it.
			abRef.assetBundle.Unload(false);
			bundles.Remove(key);
		}
	}
}
