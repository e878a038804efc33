/*
 * Waits until the player profile data exists and Downloader reports everything downloaded, then
 * lets 25 more frames end. It instantiates each hero of the current army off to the side at x =
 * -200 and renders m_camera once into a 32x32 texture while they exist. It then destroys the
 * instances and, if a campaign is set, starts the coroutine returned by its InitInactive.
 */
using System;
using System.Collections.Generic;
using Lanes;
using ServiceMessages;
using UnityEngine;

public class PreloaderMenu : MonoBehaviour {

	public Camera m_camera;
	public CampaignContainerPVE campaign;

	System.Collections.IEnumerator Start() {
		PlayerProfile profile = PlayerProfile.Instance;
		while (profile.data == null || !Downloader.AllDownloaded) {
			yield return null;
		}
		for (int i = 0; i < 25; i++) {
			yield return new WaitForEndOfFrame();
		}
		List<GameObject> gameObjects = new List<GameObject>();

		// Any exception, such as a hero name missing from Content.UnitsData, is logged. Cleanup
		// and the campaign start still run afterwards.
		try {
			Army army = profile.data.armies[profile.data.currentArmy];
			foreach (string hero in army.heroes) {
				Preload(Content.UnitsData[hero].prefab, gameObjects);
			}

			RenderTexture renderTexture = new RenderTexture(32, 32, 16);
			m_camera.targetTexture = renderTexture;
			m_camera.Render();
			m_camera.targetTexture = null;

		} catch (Exception ex) {
			Debug.LogError("Error preloading units " + ex.ToString());
		}

		foreach (var go in gameObjects) {
			Destroy(go);
		}
		if (campaign) {
			var co = campaign.InitInactive();
			if (co != null) {
				StartCoroutine(co);
			}
		}
	}

	private void Preload(string asset, List<GameObject> gameObjects) {
		UnityEngine.Object prefab = Resources.Load("Characters/" + asset);
		if (prefab == null) { return; }
		GameObject gameObject = Instantiate(prefab, new Vector3(-200, 0, 0), Quaternion.identity) as GameObject;
		gameObjects.Add(gameObject);
	}
}
