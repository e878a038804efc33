/*
 * Swaps a scene object for a prefab from a downloaded asset bundle. Start waits for the content
 * downloader to finish and looks up the bundle name in Globals. It then reuses the bundle if the
 * manager already has it, or downloads it first, before instantiating the bundle's first asset and
 * destroying the placeholder. ApplyBundle acquires the bundle from the manager, and OnDestroy
 * releases it once a URL has been built.
 */
using UnityEngine;
using System.Collections;
using static Lanes.Content;

namespace Assets.Scripts.Menus {
	public sealed class DLCReplacePrefab : MonoBehaviour {

		[Tooltip("The object that will be replaced by the downloaded content.")]
		public GameObject replace;
		
		[Tooltip("MetaGameContent/Globals Row name.")]
		public string rowName;
		
		string url;
		string replacement;

		IEnumerator Start () {
			// Polled every tenth of a second, so the Globals lookup below runs only after the
			// downloader reports everything downloaded.
			while (!Downloader.AllDownloaded) {
				yield return new WaitForSeconds(0.1f);
			}
			
			replacement = Globals.Get (rowName);
			// An empty row value means this object gets no replacement: the component disables
			// itself and the placeholder stays.
			if (string.IsNullOrEmpty(replacement)){
				enabled = false;
				yield break;
			}

			url = AssetBundleManager.HomeURL () + replacement;

			var ab = AssetBundleManager.getAssetBundle (url, Version);
			if (ab == null) {
				yield return StartCoroutine(AssetBundleManager.downloadAssetBundle(url, Version));
				ApplyBundle(AssetBundleManager.getAssetBundle(url, Version));
			} else {
				ApplyBundle(ab);
			}
		}

		void OnDestroy() {
			if (string.IsNullOrEmpty(url)) return;
			AssetBundleManager.Release (url, Version);
		}

		int Version {
			get {
				// The version comes from the content table keyed by the lower-cased bundle name,
				// and defaults to 1 when that name is absent.
				return AssetBundles.ContainsKey (replacement.ToLower ()) == false ? 1 : AssetBundles [replacement.ToLower ()].version;
			}
		}

		void ApplyBundle(AssetBundle ab) {
			if (ab == null) return;
			AssetBundleManager.Acquire (url, Version);

			GameObject go = null;
			if (replace != null && replace.transform.parent != null) {
				// When the placeholder has a parent, NGUI adds the new instance under that same
				// parent. Otherwise it is instantiated without a parent.
				go = NGUITools.AddChild (replace.transform.parent.gameObject, 
				                         ab.LoadAsset (ab.GetAllAssetNames () [0]) as GameObject);
			} else {
				go = Instantiate ( ab.LoadAsset (ab.GetAllAssetNames () [0]) ) as GameObject;
			}

			if (replace != null) {
				Destroy (replace);
			}
		}
	}
}
