/*
 * Fetches a material from an asset bundle named by MaterialName and copies its main texture onto
 * every SkinnedMeshRenderer under this object, inactive ones included. MaterialName must be set
 * before Start. Start uses a cached bundle when one exists, otherwise it downloads the bundle
 * first. The Acquire in ApplyMaterial is paired with the Release in OnDestroy.
 */
using UnityEngine;
using System.Collections;

namespace Lanes
{
    public class DLCMaterial : MonoBehaviour
    {
        public string MaterialName { get; set; }
        private string url;

        void Start()
        {
            if (string.IsNullOrEmpty(MaterialName))
            {
                Debug.LogError("DLCMaterial needs a material name.");
                Destroy(this);
                return;
            }

            url = AssetBundleManager.HomeURL() + MaterialName.ToLower();

            AssetBundle bundle = AssetBundleManager.getAssetBundle(url, Version);
            if (!bundle)
            {
                StartCoroutine(DownloadAB());
            }
            else
            {
                ApplyMaterial(bundle);
            }
        }

        int Version
        {
            get
            {
                // Bundle version from content data, defaulting to 1 when the lowercased name is
                // not listed.
                return !Content.AssetBundles.ContainsKey(MaterialName.ToLower()) ? 1 : Content.AssetBundles[MaterialName.ToLower()].version;
            }
        }

        IEnumerator DownloadAB()
        {
            yield return StartCoroutine(AssetBundleManager.downloadAssetBundle(url, Version));
            ApplyMaterial(AssetBundleManager.getAssetBundle(url, Version));
        }

        void OnDestroy()
        {
            AssetBundleManager.Release(url, Version);
        }

        void ApplyMaterial(AssetBundle bundle)
        {
            AssetBundleManager.Acquire(url, Version);

            // The asset name is the second slash-separated segment: "env/Grass" loads "Grass" from
            // the bundle at HomeURL plus "env/grass".
            var mat = Instantiate(bundle.LoadAsset(MaterialName.Split('/')[1])) as Material;
            foreach (SkinnedMeshRenderer r in gameObject.GetComponentsInChildren<SkinnedMeshRenderer>(true))
            {
                r.material.mainTexture = mat.mainTexture;
            }
        }
    }

}
